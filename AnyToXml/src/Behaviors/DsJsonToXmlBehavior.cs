/*
 * Converts a file holding a JSON array of flat objects into an XML file. FileToXmlFile reads the
 * whole file, parses it as a JArray and creates a StructData root. It hands each array element,
 * re-serialized to JSON text, to Json2Xml, which parses it into a dictionary and adds one root
 * element whose attributes are the object's fields. The document is written to disk only when
 * every element converted. All other conversion methods throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Xml;
using AnyToXml.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AnyToXml.Behaviors
{
    public class DsJsonToXmlBehavior : DsAnyToXmlBehavior
    {
        #region 文件转xml
        /// <summary>
        /// 文件转xml文件
        /// </summary>
        public override int FileToXmlFile(string filePath, string xml, ref string errMsg)
        {
            // Null or empty paths give ErrorNullParameters (1) with the enum name in errMsg. A
            // missing input file gives ErrorFileNotExists (2) with errMsg cleared to an empty
            // string.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(xml))
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            else if (!File.Exists(filePath))
            {
                errMsg = "";
                return (int)EnumErrorCode.ErrorFileNotExists;
            }
            int ret = (int)EnumErrorCode.ErrorSucc;
            FileStream fs = null;
            StreamReader sr = null;
            JArray nameValuePairs = null;
            XmlDocument doc = new XmlDocument();
            try
            {
                fs = File.OpenRead(filePath);
                sr = new StreamReader(fs);
                String sJson = sr.ReadToEnd();

                // The cast assumes the top-level JSON value is an array; an object or scalar makes
                // it throw, and the catch turns that into ErrorOther. An empty array leaves just
                // the StructData root.
                nameValuePairs = (JArray)JsonConvert.DeserializeObject(sJson);

                XmlElement ele = doc.CreateElement("StructData");
                doc.AppendChild(ele);
                int iRet = ret;
                // Example: [{"id":1,"name":"a"}] yields <StructData><root id="1" name="a"
                // /></StructData>. The first failing element stops the loop, and its detail in
                // errMsg is replaced by a fixed message.
                foreach (var pair in nameValuePairs)
                {
                    iRet = Json2Xml(pair.ToString(), ref ele, ref doc, ref errMsg);
                    if (iRet != (int)EnumErrorCode.ErrorSucc)
                    {
                        ret = iRet;
                        errMsg = "解析json2xml出错";
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                ret = (int)EnumErrorCode.ErrorOther;
                errMsg = e.Message;
            }
            finally
            {
                // Saving happens only after success, so a failed parse never overwrites an
                // existing output file. CreateFilePath first builds any missing folders of the
                // output path.
                if (doc != null && ret == (int)EnumErrorCode.ErrorSucc)
                {
                    FileHelper.CreateFilePath(xml);
                    doc.Save(xml);
                }

                if (sr != null)
                {
                    sr.Dispose();
                }

                if (fs != null)
                {
                    fs.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// 文件转xml字符串
        /// </summary>
        public override int FileToXmlString(string filePath, ref string xml, ref string errMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 文件转xmldocument对象
        /// </summary>
        public override int FileToXmlDocument(string filePath, ref XmlDocument xmlDoc, ref string errMsg)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region 字符串转xml
        /// <summary>
        /// 字符串转xml文件
        /// </summary>
        public override int StringToXmlFile(string content, string xml, ref string errMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 字符串转xml字符串
        /// </summary>
        public override int StringToXmlString(string content, ref string xml, ref string errMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 字符串转xmldocument对象
        /// </summary>
        public override int StringToXmlDocument(string content, ref XmlDocument xmlDoc, ref string errMsg)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region 文件流转xml
        /// <summary>
        /// 文件流转xml文件
        /// </summary>
        public override int StreamToXmlFile(Stream strm, string xml, ref string errMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 文件流转xml字符串
        /// </summary>
        public override int StreamToXmlString(Stream strm, ref string xml, ref string errMsg)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 文件流转xmldocument对象
        /// </summary>
        public override int StreamToXmlDocument(Stream strm, ref XmlDocument xmlDoc, ref string errMsg)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Appends one root element under ele for a single JSON object. Each top-level field
        /// becomes an attribute holding the value's ToString text, so 1 becomes "1" and true
        /// becomes "True". Attribute names come straight from the keys. A key that is not a valid
        /// XML name, or a null value, throws and yields ErrorOther.
        /// </summary>
        public static int Json2Xml(string sJson, ref XmlElement ele, ref XmlDocument doc, ref string errMsg)
        {
            if (string.IsNullOrEmpty(sJson) || ele == null || doc == null)
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            int ret = (int)EnumErrorCode.ErrorSucc;
            try
            {
                // JSON text that is not an object, such as an array, makes this cast throw.
                Dictionary<string, object> root = (Dictionary<string, object>)jsSerializer.DeserializeObject(sJson);
                XmlElement element = doc.CreateElement("root");
                ele.AppendChild(element);
                foreach (KeyValuePair<string, object> source in root)
                {
                    element.SetAttribute(source.Key, source.Value.ToString());
                }
            }
            catch (Exception e)
            {
                ret = (int)EnumErrorCode.ErrorOther;
                errMsg = e.Message;
            }

            return ret;
        }
    }
}
