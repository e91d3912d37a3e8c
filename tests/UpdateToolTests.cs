/*
 * Checks the update tool's helpers and one whole update run. Version comparison, separator
 * counting, unzipping and reading the product XML from AppData are called directly and judged by
 * their result codes and error text. The final theory builds an update site with the repo's stub
 * scripts and runs the built EduOfficeUpdateTool.exe under mono against a local server. It then
 * checks which subject version ends up in the AppData files, and its two cases differ only in
 * whether the site's MD5 is bad.
 */
using System.Diagnostics;
using System.IO;
using EduOfficeUpdateTool.Entitys;
using EduOfficeUpdateTool.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    public class UpdateToolTests
    {
        [Fact]
        public void CompareVersionTellsNewerNotNewerOtherAndUnreadable()
        {
            var err = "";
            // Version parts compare as numbers, so 2.10 is newer than 2.9 (10 > 9) and the result
            // is 1.
            Assert.Equal(1, CompareUtil.CompareVersion("3481:215:2.10:a.zip:MD5:c", "3481", "215", "2.9", ":", ref err));
            Assert.Equal(1, CompareUtil.CompareVersion("3481:215:2.0.1:a.zip:MD5:c", "3481", "215", "2.0", ":", ref err));
            // 2.0.1 beats 2.0, but 2.0 against 2.0.0 is not newer and gives 2, the same result as
            // an older 1.9.
            Assert.Equal(2, CompareUtil.CompareVersion("3481:215:2.0:a.zip:MD5:c", "3481", "215", "2.0.0", ":", ref err));
            Assert.Equal(2, CompareUtil.CompareVersion("3481:215:1.9:a.zip:MD5:c", "3481", "215", "2.0", ":", ref err));
            // A second field of 216 that does not match 215 gives 0, even though 9.0 is higher.
            Assert.Equal(0, CompareUtil.CompareVersion("3481:216:9.0:a.zip:MD5:c", "3481", "215", "2.0", ":", ref err));
            // An unparsable version gives -1 and sets the error text.
            Assert.Equal(-1, CompareUtil.CompareVersion("3481:215:x:a.zip:MD5:c", "3481", "215", "2.0", ":", ref err));
            Assert.NotEqual("", err);
        }

        [Fact]
        public void GetCharLengthCountsAndStrips()
        {
            var rest = "";
            // Counts the separators, 2 here, and hands back the string with them removed.
            Assert.Equal(2, StringUtils.GetCharLength("a:b:c", ':', ref rest));
            Assert.Equal("abc", rest);
            // No separator, or null input, gives -1.
            Assert.Equal(-1, StringUtils.GetCharLength("abc", ':', ref rest));
            Assert.Equal(-1, StringUtils.GetCharLength(null, ':', ref rest));
        }

        [Fact]
        public void UnZipFileUnpacksOrReportsABadZip()
        {
            var dir = Support.NewDir();
            Support.Write(Path.Combine(dir, "src", "sub", "f.txt"), "zipped");
            // Zips the src folder recursively with no filter, so the archive holds sub/f.txt.
            new FastZip().CreateZip(Path.Combine(dir, "a.zip"), Path.Combine(dir, "src"), true, null);
            var err = "";
            Assert.Equal(0, ZipUtils.UnZipFile(Path.Combine(dir, "a.zip"), Path.Combine(dir, "out"), ref err));
            Assert.Equal("zipped", File.ReadAllText(Path.Combine(dir, "out", "sub", "f.txt")));
            // A file that is not a zip gives 1 and an error message.
            Assert.Equal(1, ZipUtils.UnZipFile(Support.Write(Path.Combine(dir, "bad.zip"), "not a zip"), Path.Combine(dir, "out"), ref err));
            Assert.NotEqual("", err);
        }

        [Fact]
        public void EduOfficeInfoReadsAddInVersionAndProducts()
        {
            var appData = Support.NewAppData();
            var err = "";
            // A fresh AppData has no DsProduct_Office.xml, so GetInfo gives 1.
            Assert.Equal(1, new EduOfficeInfo().GetInfo(ref err));
            Support.Write(Path.Combine(appData, "DsProduct_Office.xml"),
                "<DsProduct OfficeVersion=\"4.1\"><product scheme_id=\"math\" VersionCode=\"1.0\"/><product scheme_id=\"art\" VersionCode=\"2.0\"/></DsProduct>");
            var info = new EduOfficeInfo();
            Assert.Equal(0, info.GetInfo(ref err));
            // OfficeVersionCode comes from the root element's OfficeVersion attribute.
            Assert.Equal("4.1", info.OfficeVersionCode);
            Assert.Equal(0, info.GetProductInfo("DsProduct_Office.xml", ref err));
            // Products come back in document order, with scheme_id as VersionId.
            Assert.Equal(new[] { "math:1.0", "art:2.0" }, info.ProductInfos.ConvertAll(p => p.VersionId + ":" + p.VersionCode));
        }

        private static void Run(string file, string args)
        {
            // Waits for the process to exit but ignores its exit code.
            Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }).WaitForExit();
        }

        [Theory]
        [InlineData(false, "VersionCode=\"2.0\"")]
        [InlineData(true, "VersionCode=\"1.0\"")]
        public void UpdateCycleMergesANewerSubjectUnlessItsMd5IsWrong(bool badMd5, string versionCode)
        {
            using (var server = new StaticServer())
            {
                var appData = Support.NewAppData();
                var root = Support.RepoRoot();
                // Runs the stub scripts with their arguments as they stand: the site under
                // server.Root at cloud/update offers business 2.0 over an installed 1.0,
                // optionally with a bad MD5.
                Run("sh", string.Format("\"{0}\" 15 x64", Path.Combine(root, "stubs", "office_registry.sh")));
                Run("python3", string.Format(
                    "\"{0}\" \"{1}\" cloud/update 3481 215 --subject business:2.0 --appdata \"{2}\" --installed business:1.0 {3}",
                    Path.Combine(root, "stubs", "make_update_site.py"), server.Root, appData, badMd5 ? "--bad-md5" : ""));
                var start = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} 3481 215 cloud/update",
                    Path.Combine(root, "EduOfficeUpdateTool", "bin", "Debug", "EduOfficeUpdateTool.exe"), server.Url)) { UseShellExecute = false };
                using (var tool = Process.Start(start))
                {
                    // Fails the test if the tool runs past 60 seconds.
                    Assert.True(tool.WaitForExit(60000));
                }
                // With a good MD5 the version and structures move to business 2.0. With a bad one
                // the version stays 1.0, the structures lack 2.0, and the log mentions MD5 in some
                // letter case.
                Assert.Contains(versionCode, File.ReadAllText(Path.Combine(appData, "DsProduct_Office.xml")));
                Assert.Equal(!badMd5, File.ReadAllText(Path.Combine(appData, "DsStructureForOffice.xml")).Contains("business 2.0"));
                if (badMd5)
                    Assert.Contains("MD5", File.ReadAllText(Path.Combine(appData, "EduOfficeUpdateTool.log")).ToUpper());
            }
        }
    }
}
