/*
 * Exercises the installer library end to end against a local HTTP file server. Each test instance
 * gets its own server and a fresh AppData folder, and builds installers whose config points at
 * that server. The tests check return values, the messages passed to the recorder display, the
 * files written under AppData, and the URLs and paths the config factory builds. Site lays out the
 * remote JSON and images that install, query and synchronize read. The download helpers are also
 * checked on their own, with resumed transfers seen through the server's record of the Range
 * header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DsOfficeInstallLib;
using DsOfficeInstallLib.Config;
using DsOfficeInstallLib.Display;
using DsOfficeInstallLib.FileDownload;
using Xunit;

namespace Tests
{
    public class InstallLibTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so these initializers give each test its own
        /// server, AppData folder and recorder; NewAppData also repoints the process environment at
        /// the new folder.
        /// </summary>
        private readonly StaticServer _server = new StaticServer();
        private readonly string _appData = Support.NewAppData();
        private readonly Recorder _display = new Recorder();

        /// <summary>
        /// Records each display call as schemeId:result:message; the bool formats as True or False,
        /// and an empty message leaves a trailing colon, e.g. math:True:.
        /// </summary>
        private sealed class Recorder : IDisplay
        {
            public readonly List<string> Shown = new List<string>();

            public void Display(string schemeId, bool installSucceded, string errMsg)
            {
                Shown.Add(schemeId + ":" + installSucceded + ":" + errMsg);
            }
        }

        public InstallLibTests()
        {
            // Every test starts with scheme math served with two structures named new 1 and new 2.
            Site("math", "new");
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private void Site(string scheme, string name)
        {
            // Uses the json/office/scheme and png/office/scheme layout that the config factory
            // turns into URLs. For Site("art","art") the IDs are art_1 and art_2, the names art 1
            // and art 2, and art_2.png holds the text image 2.
            Support.Write(Path.Combine(_server.Root, "json", "office", scheme, "json.txt"), "{\"success\":true,\"structure_info\":[" +
                string.Join(",", new[] { 1, 2 }.Select(n => string.Format(
                    "{{\"STRUCTURE_ID_CHAR\":\"{0}_{1}\",\"STRUCTURE_ID\":{1},\"SCHEME_ID_CHAR\":\"{0}\",\"STRUCTURE_NAME\":\"{2} {1}\",\"SORT_ID\":{1},\"TS\":\"t\"}}",
                    scheme, n, name))) + "]}");
            foreach (var n in new[] { 1, 2 })
                Support.Write(Path.Combine(_server.Root, "png", "office", scheme, scheme + "_" + n + ".png"), "image " + n);
        }

        private Installer NewInstaller(string scheme = "math", EnumSynchronizeType type = EnumSynchronizeType.SynchronizeTypeXml,
            bool overWrite = true, string server = null)
        {
            // The defaults give the math scheme and XML sync with overwrite and backup; a null
            // server means this instance's StaticServer.
            return new Installer(new InstallConfig
            {
                Server = server ?? _server.Url, BaseJsonPath = "json", BasePngPath = "png", ProductId = "office", SchemeId = scheme,
                SyncConfig = new SynchronizeConfig { SynchronizeType = type, OverWrite = overWrite, UseBackup = true }
            }, _display);
        }

        [Fact]
        public void InstallSubjectDownloadsImagesAndReportsSuccess()
        {
            Assert.True(NewInstaller().InstallSubject());
            // Single requires exactly one display call for the install, with an empty error
            // message.
            Assert.Equal("math:True:", _display.Shown.Single());
            // The image lands under AppData in the Office scheme folder that CreatePathConfig
            // yields for math.
            Assert.Equal("image 2", File.ReadAllText(Path.Combine(_appData, "Office", "math1", "math_2.png")));
            Assert.Equal(2, NewInstaller().Query().Structures.Count);
        }

        [Fact]
        public void ServerDownOrMissingImageFailsWithMessage()
        {
            var down = NewInstaller(server: "127.0.0.1:" + Support.FreePort());
            Assert.False(down.InstallSubject());
            Assert.StartsWith("math:False:下载结构文件失败", _display.Shown.Last());
            Assert.Null(down.Query());
            Assert.False(down.Synchronize());
            // With the server reachable, removing one image makes the install fail at the image
            // step instead.
            File.Delete(Path.Combine(_server.Root, "png", "office", "math", "math_2.png"));
            Assert.False(NewInstaller().InstallSubject());
            Assert.StartsWith("math:False:下载图片失败", _display.Shown.Last());
            // A reachable but unparsable json.txt also makes Query return null.
            Support.Write(Path.Combine(_server.Root, "json", "office", "bad", "json.txt"), "not json");
            Assert.Null(NewInstaller("bad").Query());
        }

        [Theory]
        [InlineData(EnumSynchronizeType.SynchronizeTypeXml, "DsStructureForOffice.xml")]
        [InlineData(EnumSynchronizeType.SynchronizeTypeJson, "DsStructureForOffice.json")]
        public void SynchronizeThenQueryLocalGivesBackTheRemoteStructures(EnumSynchronizeType type, string file)
        {
            // A fresh AppData has no local structure file yet, so QueryLocal gives null.
            Assert.Null(NewInstaller(type: type).QueryLocal());
            Site("art", "art");
            Assert.True(NewInstaller("art", type).Synchronize());
            // The second sync finds the file written by the first, so with UseBackup a .bak copy
            // is expected beside it.
            Assert.True(NewInstaller(type: type).Synchronize());
            Assert.True(File.Exists(Path.Combine(_appData, file + ".bak")));
            var remote = NewInstaller(type: type).Query().Structures;
            var local = NewInstaller(type: type).QueryLocal().Structures;
            // Local data must match the remote data item by item, in the same order.
            Assert.Equal(remote.Select(s => s.ToString()), local.Select(s => s.ToString()));
            // Only the XML file is checked for still holding the art scheme after math was synced
            // into it.
            if (type == EnumSynchronizeType.SynchronizeTypeXml)
                Assert.Equal(2, NewInstaller("art", type).QueryLocal().Structures.Count);
            // With overwrite off and the local file already present, Synchronize is expected to
            // fail.
            Assert.False(NewInstaller(type: type, overWrite: false).Synchronize());
        }

        [Fact]
        public void ConfigsBuildUrlsAndPaths()
        {
            var factory = new ConfigFactory();
            var config = new InstallConfig { Server = "host:81", BaseJsonPath = "json", BasePngPath = "png", ProductId = "office", SchemeId = "math" };
            Assert.Equal("http://host:81/json/office/math/json.txt", factory.CreateJsonConfig(config).Make());
            Assert.Equal("http://host:81/png/office/math/", factory.CreatePngConfig(config).Make());
            Assert.EndsWith("\\DsCloudProduct1.0\\Office\\math1\\", factory.CreatePathConfig(config).Make());
            // A server with a scheme and a trailing slash is used as is, and empty path parts and
            // an empty scheme are left out of both the URL and the folder.
            config = new InstallConfig { Server = "https://host/", ProductId = "office" };
            Assert.Equal("https://host/office/json.txt", factory.CreateJsonConfig(config).Make());
            Assert.EndsWith("\\DsCloudProduct1.0\\Office\\", factory.CreatePathConfig(config).Make());
            // With nothing set, the JSON URL is empty.
            Assert.Equal("", factory.CreateJsonConfig(new InstallConfig()).Make());
        }

        [Fact]
        public void DownloadCheckTellsMissingResumeRestartAndValid()
        {
            var dir = Support.NewDir();
            var file = Path.Combine(dir, "f.bin");
            var sidecar = file + ".txt";
            // When neither the file nor the sidecar exists, the code is 1.
            Assert.Equal(1, DownloadCheck.CheckFileExists(file, sidecar, "AA"));
            var md5 = Support.Md5(Support.Write(file, "whole"));
            // When the file's own MD5 matches and there is no sidecar, the code is 4.
            Assert.Equal(4, DownloadCheck.CheckFileExists(file, sidecar, md5));
            Support.Write(sidecar, "aa\n");
            // A sidecar holding the expected hash, matched here across case and a trailing
            // newline, gives 2; a different expected hash gives 3.
            Assert.Equal(2, DownloadCheck.CheckFileExists(file, sidecar, "AA"));
            Assert.Equal(3, DownloadCheck.CheckFileExists(file, sidecar, "BB"));
            // A file with a wrong hash and no sidecar also gives 3.
            File.Delete(sidecar);
            Assert.Equal(3, DownloadCheck.CheckFileExists(file, sidecar, "AA"));
        }

        [Fact]
        public void HttpDownloadResumesRestartsAndChecksMd5()
        {
            // Ten bytes are served, so a four-byte partial file still needs bytes 4 to 9.
            var source = Support.Write(Path.Combine(_server.Root, "f.bin"), "0123456789");
            var md5 = Support.Md5(source);
            // The target is given with a backslash, and the checks read the slash form, where the
            // download is expected to land.
            var target = Path.Combine(Support.NewDir(), "sub") + "\\f.bin";
            var local = target.Replace('\\', '/');
            var download = new HttpDownload();
            Support.Write(local, "0123");
            Support.Write(local + ".txt", md5);
            // A partial file plus a sidecar with the right hash makes the download resume: the
            // server sees bytes=4- and answers 206 with 456789, and the sidecar is removed on
            // success.
            Assert.Equal(0, download.DownloadFile(_server.Url + "f.bin", target, md5));
            Assert.Equal("bytes=4-", _server.LastRange);
            Assert.Equal("0123456789", File.ReadAllText(local));
            Assert.False(File.Exists(local + ".txt"));
            // Wrong content with no sidecar restarts the download: no Range header is sent, and
            // the full body comes back.
            File.WriteAllText(local, "wrong");
            Assert.Equal(0, download.DownloadFile(_server.Url + "f.bin", target, md5));
            Assert.Null(_server.LastRange);
            Assert.Equal("0123456789", File.ReadAllText(local));
            // An expected hash that the body does not match gives -1.
            Assert.Equal(-1, download.DownloadFile(_server.Url + "f.bin", target + "2", "00000000000000000000000000000000"));
        }
    }
}
