/*
 * Example caller of AnyToXml. Args: <json array file> <structure xml file> <scheme id>.
 * Converts the json to <StructData><root .../></StructData> and merges it into the xml file,
 * replacing that scheme's old root elements.
 */
using System;
using System.IO;
using AnyToXml;
using AnyToXml.Behaviors;
using AnyToXml.Utils;

namespace AnyToXmlExample
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            var errMsg = string.Empty;
            var converted = Path.GetTempFileName();
            var ret = new DsAnyToXml(new DsJsonToXmlBehavior()).FileToXmlFile(args[0], converted, ref errMsg);
            if (ret == 0)
            {
                ret = new XmlUtil().CombineXml(args[1], converted, ref errMsg, true,
                    string.Format("/StructData/root[@SCHEME_ID_CHAR='{0}']", args[2]));
            }
            Console.WriteLine("code {0} {1}", ret, errMsg);
            Console.WriteLine(File.ReadAllText(args[1]));
            return ret;
        }
    }
}
