using System.IO;
using System.Security.Cryptography;
using System.Text;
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
        private readonly UploadServer _server = new UploadServer();
        private readonly UploadUtil _util = new UploadUtil(new HttpUpload());

        public void Dispose()
        {
            _server.Dispose();
        }

        private string Stored(string name)
        {
            return File.ReadAllText(Path.Combine(_server.Storage, "dsbucket", name));
        }

        [Fact]
        public void FilePostAnswersWhatWasPostedAndCodesTellErrors()
        {
            var file = Support.Write(Path.Combine(Support.NewDir(), "f.txt"), "plain");
            string err = "", result = "";
            Assert.Equal(0, _util.PerformUpload(_server.BaseUrl + "/upload", file, ref err, ref result, "name=f.txt"));
            var md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("name=f.txt"));
            Assert.Equal("size=10;md5=" + System.BitConverter.ToString(md5).Replace("-", "").ToLower(), result);
            Assert.Equal(1, _util.PerformUpload("", file, ref err, ref result));
            Assert.Equal(2, _util.PerformUpload(_server.BaseUrl + "/upload", file + ".none", ref err, ref result));
            Assert.Equal(3, new UploadUtil().PerformUpload(_server.BaseUrl + "/upload", file, ref err, ref result, "a=1"));
            Assert.Equal(4, _util.PerformUpload(_server.BaseUrl + "/upload", file, ref err, ref result));
            Assert.Equal(4, _util.PerformUpload("http://127.0.0.1:" + Support.FreePort() + "/upload", file, ref err, ref result, "a=1"));
        }

        [Fact]
        public void SavedWordZipAndPowerPointReachObjectStorage()
        {
            string err = "", result = "";
            var guid = System.Guid.NewGuid().ToString();
            Assert.Equal(0, _util.PerformUpload(new Word.Document("word text"), _server.BaseUrl + "/upload", ref err, ref result,
                guid, true, "name=" + guid, false, "", true));
            Assert.Equal(0, new HttpUpload().Upload("oss.local", _server.BaseUrl, Path.Combine(Path.GetTempPath(), guid + ".zip"), "w.zip", ref err, ref result));
            using (var zip = new ZipFile(Path.Combine(_server.Storage, "dsbucket", "w.zip")))
                Assert.Equal("word text", new StreamReader(zip.GetInputStream(zip[0])).ReadToEnd());
            guid = System.Guid.NewGuid().ToString();
            Assert.StartsWith("size=", _util.PerformUpload(new PowerPoint.Presentation("slides"), _server.BaseUrl + "/upload", ref err,
                guid, true, "name=" + guid));
            Assert.Equal(0, new HttpUpload().Upload("oss.local", _server.BaseUrl, Path.Combine(Path.GetTempPath(), guid + ".pptx"), "p.pptx", ref err, ref result));
            Assert.Equal("slides", Stored("p.pptx"));
        }

        [Fact]
        public void StorageRefusesABadSignatureAndMissingServiceInfo()
        {
            var file = Support.Write(Path.Combine(Support.NewDir(), "f.txt"), "plain");
            var err = "";
            var sdk = new DsAliyunSDK("oss.local", _server.BaseUrl) { OSSAccessKeyId = "wrong" };
            Assert.Equal(7, new HttpUpload().Upload(sdk, file, "f.txt", ref err));
            Assert.Contains("SignatureDoesNotMatch", err);
            Assert.False(File.Exists(Path.Combine(_server.Storage, "dsbucket", "f.txt")));
            Assert.Equal(6, new HttpUpload().Upload(new DsAliyunSDK("oss.local", "http://127.0.0.1:" + Support.FreePort()), file, "f.txt", ref err));
        }
    }
}
