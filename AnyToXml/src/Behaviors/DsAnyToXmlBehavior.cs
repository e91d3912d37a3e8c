/*
 * Defines the conversion contract that DsAnyToXml forwards to. Nine abstract methods cover three
 * inputs (file path, string content, stream) crossed with three outputs (XML file, XML string,
 * XmlDocument). Each returns an EnumErrorCode value as int and reports detail through errMsg.
 */
using System.Xml;

namespace AnyToXml.Behaviors
{
    /// <summary>
    /// Subclasses must implement all nine methods. One that does not support a combination may
    /// throw instead of returning a code, as DsJsonToXmlBehavior does for eight of them.
    /// </summary>
    public abstract class DsAnyToXmlBehavior
    {
        #region 文件转xml

        /// <summary>
        /// 文件转xml文件
        /// </summary>
        public abstract int FileToXmlFile(string filePath, string xml, ref string errMsg);

        /// <summary>
        /// 文件转xml字符串
        /// </summary>
        public abstract int FileToXmlString(string filePath, ref string xml, ref string errMsg);

        /// <summary>
        /// 文件转xmldocument对象
        /// </summary>
        public abstract int FileToXmlDocument(string filePath, ref XmlDocument xmlDoc, ref string errMsg);

        #endregion

        #region 字符串转xml
        /// <summary>
        /// 字符串转xml文件
        /// </summary>
        public abstract int StringToXmlFile(string content, string xml, ref string errMsg);

        /// <summary>
        /// 字符串转xml字符串
        /// </summary>
        public abstract int StringToXmlString(string content, ref string xml, ref string errMsg);

        /// <summary>
        /// 字符串转xmldocument对象
        /// </summary>
        public abstract int StringToXmlDocument(string content, ref XmlDocument xmlDoc, ref string errMsg);

        #endregion

        #region 文件流转xml
        /// <summary>
        /// 文件流转xml文件
        /// </summary>
        public abstract int StreamToXmlFile(System.IO.Stream strm, string xml, ref string errMsg);

        /// <summary>
        /// 文件流转xml字符串
        /// </summary>
        public abstract int StreamToXmlString(System.IO.Stream strm, ref string xml, ref string errMsg);

        /// <summary>
        /// 文件流转xmldocument对象
        /// </summary>
        public abstract int StreamToXmlDocument(System.IO.Stream strm, ref XmlDocument xmlDoc, ref string errMsg);
        #endregion
    }
}
