/*
 * Example caller of DsUploadUtil. Args: <upload service base url> <storage host> <storage folder>.
 * Uploads a plain file by form post, a Word document and a PowerPoint presentation (zipped and
 * not), then puts each saved file into object storage and compares the stored bytes.
 */
using System;
using System.IO;
using DsUploadUtil;
using DsUploadUtil.Behaviors;
using ICSharpCode.SharpZipLib.Zip;
using Word = Microsoft.Office.Interop.Word;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace UploadExample
{
    internal class Program
    {
        /// <summary>
        /// Set once from the arguments in Main and read again by Store.
        /// </summary>
        private static string baseUrl, host, storage;
        /// <summary>
        /// Sticky: any check that misses its expectation sets it, and Main then exits with 1.
        /// </summary>
        private static bool failed;

        private static int Main(string[] args)
        {
            baseUrl = args[0];
            host = args[1];
            storage = args[2];
            var util = new UploadUtil(new HttpUpload());
            string err = "", result = "";
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "plain file");
            // These three calls check the codes the example expects: 0 for a form post with an
            // extra field, 1 for an empty url and 2 for a missing file.
            Report("form post", util.PerformUpload(baseUrl + "/upload", file, ref err, ref result, "name=plain.txt"), 0, result);
            Report("empty url", util.PerformUpload("", file, ref err, ref result), 1, err);
            Report("missing file", util.PerformUpload(baseUrl + "/upload", file + ".none", ref err, ref result), 2, err);
            // Each Office upload runs twice, first sent as it is and then zipped.
            foreach (var zip in new[] { false, true })
            {
                // Store later expects a temp file named by this Guid plus .zip or the Office
                // extension.
                var guid = Guid.NewGuid().ToString();
                result = "";
                var code = util.PerformUpload(new Word.Document("word text"), baseUrl + "/upload", ref err, ref result,
                    guid, true, "name=" + guid, false, "", zip);
                Report("word zip=" + zip, code, 0, result);
                Store(guid + (zip ? ".zip" : ".docx"), "word text");
                guid = Guid.NewGuid().ToString();
                // The PowerPoint overload returns the result text rather than a code, so an empty
                // result is reported as code 4 to count as a failure.
                result = util.PerformUpload(new PowerPoint.Presentation("slide text"), baseUrl + "/upload", ref err,
                    guid, true, "name=" + guid, false, "", zip);
                Report("powerpoint zip=" + zip, result == "" ? 4 : 0, 0, result);
                Store(guid + (zip ? ".zip" : ".pptx"), "slide text");
            }
            return failed ? 1 : 0;
        }

        private static void Report(string job, int code, int expected, string text)
        {
            failed |= code != expected;
            Console.WriteLine("{0}: code {1} {2}", job, code, text);
        }

        /// <summary>Puts a saved temp file into object storage and checks the stored content.</summary>
        private static void Store(string name, string expected)
        {
            // The file is looked up in the temp folder under the name the upload loop built.
            var source = Path.Combine(Path.GetTempPath(), name);
            string err = "", result = "";
            var code = new HttpUpload().Upload(host, baseUrl, source, name, ref err, ref result);
            // The example expects the storage folder to hold a dsbucket folder mirroring what was
            // put.
            var stored = Path.Combine(storage, "dsbucket", name);
            var text = "";
            if (File.Exists(stored))
            {
                if (name.EndsWith(".zip"))
                {
                    // A zip is checked by the text of its first entry.
                    using (var zip = new ZipFile(stored))
                    using (var reader = new StreamReader(zip.GetInputStream(zip[0])))
                    {
                        text = reader.ReadToEnd();
                    }
                }
                else
                {
                    text = File.ReadAllText(stored);
                }
            }
            // A content mismatch fails even when the put returned 0; Report below checks the code
            // as well.
            failed |= text != expected;
            Report("storage " + name, code, 0, text == expected ? "stored content matches" : "stored content differs " + err);
        }
    }
}
