/*
 * Exercises the AnyToXml library through files on disk: json array to xml conversion and its error
 * codes, replacing and removing root elements in an xml file, and FileHelper's md5 check, folder
 * copy and last-line read. Each fact writes its inputs under _dir, runs one call and loads the
 * result with XmlDocument to assert on it.
 */
using System.IO;
using System.Xml;
using AnyToXml;
using AnyToXml.Behaviors;
using AnyToXml.Utils;
using Xunit;

namespace Tests
{
    public class AnyToXmlTests
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so each one gets its own _dir.
        /// </summary>
        private readonly string _dir = Support.NewDir();

        [Fact]
        public void JsonArrayFileBecomesStructDataRoots()
        {
            // Each object of the array becomes one root element with its properties as attributes;
            // the number 2 is read back as the text 2.
            var json = Support.Write(Path.Combine(_dir, "a.json"), "[{\"SCHEME_ID_CHAR\":\"math\",\"SORT_ID\":2},{\"SCHEME_ID_CHAR\":\"art\",\"SORT_ID\":1}]");
            var err = "";
            Assert.Equal(0, new DsAnyToXml(new DsJsonToXmlBehavior()).FileToXmlFile(json, Path.Combine(_dir, "a.xml"), ref err));
            var doc = new XmlDocument();
            doc.Load(Path.Combine(_dir, "a.xml"));
            Assert.Equal("2", doc.SelectSingleNode("/StructData/root[@SCHEME_ID_CHAR='math']/@SORT_ID").Value);
            Assert.Equal(2, doc.SelectNodes("/StructData/root").Count);
        }

        [Fact]
        public void ConversionErrorsGiveCodesAndWriteNothing()
        {
            var err = "";
            var target = Path.Combine(_dir, "b.xml");
            // The checks run in this order: a converter without a behavior fails before its
            // arguments are looked at, an empty path fails before existence is checked, and a json
            // object rather than an array gives ErrorOther.
            Assert.Equal((int)EnumErrorCode.ErrorBehaviorNull, new DsAnyToXml().FileToXmlFile("a.json", target, ref err));
            var converter = new DsAnyToXml(new DsJsonToXmlBehavior());
            Assert.Equal((int)EnumErrorCode.ErrorNullParameters, converter.FileToXmlFile("", target, ref err));
            Assert.Equal((int)EnumErrorCode.ErrorFileNotExists, converter.FileToXmlFile(Path.Combine(_dir, "none.json"), target, ref err));
            var obj = Support.Write(Path.Combine(_dir, "obj.json"), "{\"a\":1}");
            Assert.Equal((int)EnumErrorCode.ErrorOther, converter.FileToXmlFile(obj, target, ref err));
            // None of the failing calls leaves the target file behind.
            Assert.False(File.Exists(target));
        }

        [Fact]
        public void CombineXmlReplacesMatchedRootsAndKeepsOthers()
        {
            var dst = Support.Write(Path.Combine(_dir, "dst.xml"), "<StructData><root S=\"math\" N=\"old\"/><root S=\"art\" N=\"kept\"/></StructData>");
            // The comment before the new root must not count as an element: math is replaced once
            // and art is kept, two roots in all.
            var src = Support.Write(Path.Combine(_dir, "src.xml"), "<StructData><!-- new --><root S=\"math\" N=\"new\"/></StructData>");
            var err = "";
            Assert.Equal(0, new XmlUtil().CombineXml(dst, src, ref err, true, "/StructData/root[@S='math']"));
            var doc = new XmlDocument();
            doc.Load(dst);
            Assert.Equal("new", doc.SelectSingleNode("/StructData/root[@S='math']/@N").Value);
            Assert.Equal("kept", doc.SelectSingleNode("/StructData/root[@S='art']/@N").Value);
            Assert.Equal(2, doc.SelectNodes("/StructData/root").Count);
        }

        [Fact]
        public void RemoveXmlElementDropsMatchedNodes()
        {
            var path = Support.Write(Path.Combine(_dir, "r.xml"), "<StructData><root S=\"math\"/><root S=\"art\"/></StructData>");
            var err = "";
            Assert.Equal(0, new XmlUtil().RemoveXmlElement(path, "/StructData/root[@S='math']", ref err));
            var doc = new XmlDocument();
            doc.Load(path);
            Assert.Equal("art", doc.SelectSingleNode("/StructData/root/@S").Value);
            Assert.Equal(1, doc.SelectNodes("/StructData/root").Count);
        }

        [Fact]
        public void FileHelperChecksMd5CopiesFoldersAndReadsLastLine()
        {
            var file = Support.Write(Path.Combine(_dir, "src", "sub", "f.txt"), "one\ntwo\nlast");
            Assert.True(FileHelper.IsValidFile(file, Support.Md5(file)));
            // A digest that does not match the file gives false.
            Assert.False(FileHelper.IsValidFile(file, "00000000000000000000000000000000"));
            // CopyDir copies nested folders, so sub/f.txt reappears under dst.
            Assert.True(FileHelper.CopyDir(Path.Combine(_dir, "src"), Path.Combine(_dir, "dst")));
            Assert.Equal("one\ntwo\nlast", File.ReadAllText(Path.Combine(_dir, "dst", "sub", "f.txt")));
            string line = "", err = "";
            // With \n separators the last line comes back without any separator.
            Assert.Equal(0, FileHelper.ReadLastLine(file, ref line, ref err));
            Assert.Equal("last", line);
        }
    }
}
