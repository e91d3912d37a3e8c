/*
 * Drives the upload library against the Python upload server that each test instance starts. File
 * posts are checked for the echoed size and hash and for numbered error codes. Word and PowerPoint
 * documents are saved to temp copies, which are then put to object storage and read back from the
 * server's storage folder. A storage refusal and a connection dropped without an answer are
 * expected to give 7, and an unreachable base URL 6.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using DsUploadUtil;
using DsUploadUtil.Behaviors;
using DsUploadUtil.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace Tests
{
    public class UploadUtilTests : System.IDisposable
    {
        /// <summary>
        /// Each test instance starts its own server process, which also repoints the default proxy
        /// at it.
        /// </summary>
        private readonly UploadServer _server = new UploadServer();
        private readonly UploadUtil _util = new UploadUtil(new HttpUpload());

        public void Dispose()
        {
            _server.Dispose();
        }

        private string Stored(string name)
        {
            // Objects land under Storage/dsbucket, using their key as the file name.
            return File.ReadAllText(Path.Combine(_server.Storage, "dsbucket", name));
        }

        [Fact]
        public void FilePostAnswersWhatWasPostedAndCodesTellErrors()
        {
            var file = Support.Write(Path.Combine(Support.NewDir(), "f.txt"), "plain");
            string err = "", result = "";
            // The reply echoes the posted parameter string: its 10 characters and the lowercase
            // MD5 of name=f.txt.
            Assert.Equal(0, _util.PerformUpload(_server.BaseUrl + "/upload", file, ref err, ref result, "name=f.txt"));
            var md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("name=f.txt"));
            Assert.Equal("size=10;md5=" + System.BitConverter.ToString(md5).Replace("-", "").ToLower(), result);
            // An empty URL gives 1, a missing file 2, and an UploadUtil built without an upload
            // behaviour 3.
            Assert.Equal(1, _util.PerformUpload("", file, ref err, ref result));
            Assert.Equal(2, _util.PerformUpload(_server.BaseUrl + "/upload", file + ".none", ref err, ref result));
            Assert.Equal(3, new UploadUtil().PerformUpload(_server.BaseUrl + "/upload", file, ref err, ref result, "a=1"));
            // Omitting the parameter string, or having nothing listening on the port, gives 4.
            Assert.Equal(4, _util.PerformUpload(_server.BaseUrl + "/upload", file, ref err, ref result));
            Assert.Equal(4, _util.PerformUpload("http://127.0.0.1:" + Support.FreePort() + "/upload", file, ref err, ref result, "a=1"));
        }

        [Fact]
        public void SavedWordZipAndPowerPointReachObjectStorage()
        {
            string err = "", result = "";
            var guid = System.Guid.NewGuid().ToString();
            var document = new Word.Document("word text") { FullName = "open.docx" };
            Assert.Equal(0, _util.PerformUpload(document, _server.BaseUrl + "/upload", ref err, ref result,
                guid, true, "name=" + guid, false, "", true));
            // Saving for upload leaves the open document's name as it was.
            Assert.Equal("open.docx", document.FullName);
            // The zip copy stays in the temp folder, named by the GUID; uploading it and reading
            // entry 0 shows it holds the document text.
            Assert.Equal(0, new HttpUpload().Upload("oss.local", _server.BaseUrl, Path.Combine(Path.GetTempPath(), guid + ".zip"), "w.zip", ref err, ref result));
            using (var zip = new ZipFile(Path.Combine(_server.Storage, "dsbucket", "w.zip")))
                Assert.Equal("word text", new StreamReader(zip.GetInputStream(zip[0])).ReadToEnd());
            guid = System.Guid.NewGuid().ToString();
            var presentation = new PowerPoint.Presentation("slides") { FullName = "open.pptx" };
            // The PowerPoint overload returns the server reply itself, here starting with size=,
            // and leaves its copy at temp/GUID.pptx.
            Assert.StartsWith("size=", _util.PerformUpload(presentation, _server.BaseUrl + "/upload", ref err,
                guid, true, "name=" + guid));
            Assert.Equal("open.pptx", presentation.FullName);
            Assert.Equal(0, new HttpUpload().Upload("oss.local", _server.BaseUrl, Path.Combine(Path.GetTempPath(), guid + ".pptx"), "p.pptx", ref err, ref result));
            Assert.Equal("slides", Stored("p.pptx"));
        }

        [Fact]
        public void StorageRefusalDroppedConnectionAndMissingServiceInfoGiveCodes()
        {
            var file = Support.Write(Path.Combine(Support.NewDir(), "f.txt"), "plain");
            var err = "";
            var sdk = new DsAliyunSDK("oss.local", _server.BaseUrl) { OSSAccessKeyId = "wrong" };
            // A wrong key id makes storage refuse with SignatureDoesNotMatch, which gives code 7
            // and stores nothing.
            Assert.Equal(7, new HttpUpload().Upload(sdk, file, "f.txt", ref err));
            Assert.Contains("SignatureDoesNotMatch", err);
            Assert.False(File.Exists(Path.Combine(_server.Storage, "dsbucket", "f.txt")));
            // storage that takes the file and drops the connection without an answer
            var drop = new TcpListener(IPAddress.Loopback, 0);
            drop.Start();
            new Thread(() =>
            {
                // Reads one byte at a time until the received text ends with the file body plain,
                // then closes without replying.
                using (var client = drop.AcceptTcpClient())
                    for (var got = ""; !got.EndsWith("plain");)
                        got += Encoding.ASCII.GetString(new BinaryReader(client.GetStream()).ReadBytes(1));
            }) { IsBackground = true }.Start();
            sdk = new DsAliyunSDK("oss.local", _server.BaseUrl);
            // Loopback addresses bypass this proxy, so only requests for the bucket host reach the
            // dropping listener; the setting stays in effect until the next UploadServer replaces
            // it.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)drop.LocalEndpoint).Port, true);
            // A connection closed without an answer also gives 7.
            Assert.Equal(7, new HttpUpload().Upload(sdk, file, "f.txt", ref err));
            drop.Stop();
            // A base URL with nothing listening gives 6.
            Assert.Equal(6, new HttpUpload().Upload(new DsAliyunSDK("oss.local", "http://127.0.0.1:" + Support.FreePort()), file, "f.txt", ref err));
        }
    }
}
