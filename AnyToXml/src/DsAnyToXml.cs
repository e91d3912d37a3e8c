/*
 * Holds one DsAnyToXmlBehavior and forwards each of the nine conversion calls to it unchanged, so
 * the conversion can be chosen at construction or swapped later with SetBehavior. Every method
 * first checks that a behavior is set; if not, it returns ErrorBehaviorNull (3) without touching
 * errMsg or the output arguments. Return codes, errMsg and any exception the behavior throws reach
 * the caller as they are. With DsJsonToXmlBehavior, only FileToXmlFile returns a code; the others
 * throw NotSupportedException.
 */
using AnyToXml.Behaviors;
using AnyToXml.Utils;
using System.IO;
using System.Xml;

namespace AnyToXml
{
    public class DsAnyToXml
    {
        /// <summary>
        /// The conversion that every public method delegates to; it stays null until a behavior is
        /// supplied.
        /// </summary>
        private DsAnyToXmlBehavior _anyToXmlBehavior;

        public DsAnyToXml(DsAnyToXmlBehavior behavior)
        {
            this._anyToXmlBehavior = behavior;
        }

        /// <summary>
        /// Leaves no behavior set, so every conversion returns ErrorBehaviorNull until SetBehavior
        /// is called.
        /// </summary>
        public DsAnyToXml()
        { 
            this._anyToXmlBehavior = null;
        }

        /// <summary>
        /// Replaces the behavior for all later calls. Passing null puts the instance back into the
        /// ErrorBehaviorNull state.
        /// </summary>
        public void SetBehavior(DsAnyToXmlBehavior behavior)
        {
            this._anyToXmlBehavior = behavior;
        }

        /// <summary>
        /// 文件转xml文件
        /// </summary>
        public int FileToXmlFile(string filePath, string xml, ref string errMsg)
        {
            // Example: new DsAnyToXml().FileToXmlFile("a.json", "b.xml", ref err) returns 3 and
            // writes nothing. With a DsJsonToXmlBehavior set, the same call converts the file.
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.FileToXmlFile(filePath, xml, ref errMsg);
        }

        /// <summary>
        /// 文件转xml字符串
        /// </summary>
        public int FileToXmlString(string filePath, ref string xml, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.FileToXmlString(filePath, ref xml, ref errMsg);
        }

        /// <summary>
        /// 文件转xmldocument对象
        /// </summary>
        public int FileToXmlDocument(string filePath, ref XmlDocument xmlDoc, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.FileToXmlDocument(filePath, ref xmlDoc, ref errMsg);
        }

        /// <summary>
        /// 字符串转xml文件
        /// </summary>
        public int StringToXmlFile(string content, string xml, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            // content is handed over unchanged; no check of it is made at this level.
            return _anyToXmlBehavior.StringToXmlFile(content, xml, ref errMsg);
        }

        /// <summary>
        /// 字符串转xml字符串
        /// </summary>
        public int StringToXmlString(string content, ref string xml, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.StringToXmlString(content, ref xml, ref errMsg);
        }

        /// <summary>
        /// 字符串转xmldocument对象
        /// </summary>
        public int StringToXmlDocument(string content, ref XmlDocument xmlDoc, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.StringToXmlDocument(content, ref xmlDoc, ref errMsg);
        }

        /// <summary>
        /// 文件流转xml文件
        /// </summary>
        public int StreamToXmlFile(Stream strm, string xml, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            // The stream is passed on as is; this class neither reads nor closes it.
            return _anyToXmlBehavior.StreamToXmlFile(strm, xml, ref errMsg);
        }

        /// <summary>
        /// 文件流转xml字符串
        /// </summary>
        public int StreamToXmlString(Stream strm, ref string xml, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.StreamToXmlString(strm, ref xml, ref errMsg);
        }

        /// <summary>
        /// 文件流转xmldocument对象
        /// </summary>
        public int StreamToXmlDocument(Stream strm, ref XmlDocument xmlDoc, ref string errMsg)
        {
            if (_anyToXmlBehavior == null)
            {
                return (int)EnumErrorCode.ErrorBehaviorNull;
            }
            return _anyToXmlBehavior.StreamToXmlDocument(strm, ref xmlDoc, ref errMsg);
        }
    }
}
