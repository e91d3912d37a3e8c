/*
 * Edits XML documents in place: it removes every node an XPath selects, and merges one document's
 * top-level children into another whose root has the same name. The three RemoveXmlElement
 * overloads differ only in where the document comes from and where it is saved. The path-based
 * CombineXml loads both files and calls the document-based CombineXml. That overload optionally
 * prunes the destination with RemoveXmlElement, then CombineXmlBase copies the children across.
 * All methods return EnumErrorCode values as int and put exception text in errMsg.
 */
using System;
using System.Xml;

namespace AnyToXml.Utils
{
    public class XmlUtil
    {
        /// <summary>
        /// Loads the file, deletes all matches of xpath and always writes the result back to the
        /// same path, even when nothing matched. Any load, XPath or save exception gives ErrorXml
        /// (8).
        /// </summary>
        public int RemoveXmlElement(string xmlPath, string xpath, ref string errMsg)
        {
            if (string.IsNullOrEmpty(xpath) || string.IsNullOrEmpty(xmlPath))
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            int ret = (int)EnumErrorCode.ErrorSucc;
            XmlDocument doc = null;
            try
            {
                int count = 0;
                XmlNode node = null;
                doc = new XmlDocument();
                // A null resolver stops Load from fetching external DTDs or entities that the file
                // references.
                doc.XmlResolver = null;
                doc.Load(xmlPath);
                XmlNodeList nodeList = doc.SelectNodes(xpath);
                if (nodeList != null)
                {
                    if ((count = nodeList.Count) != 0)
                    {
                        // Matches are removed from last to first: with three matches, items 2, 1
                        // and 0 go in that order. A match without a parent, such as an attribute,
                        // has a null ParentNode, so the call throws into the catch.
                        for (int i = count; i > 0; i--)
                        {
                            node = nodeList.Item(i - 1);
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }
                doc.Save(xmlPath);
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                ret = (int)EnumErrorCode.ErrorXml;
            }
            finally
            {
            }
            return ret;
        }

        /// <summary>
        /// Performs the same removal, but hands the loaded and pruned document back through
        /// xmlDocument, replacing whatever the caller passed in. The file is written only when
        /// saveXml is true.
        /// </summary>
        public int RemoveXmlElement(string xmlPath, string xpath, ref XmlDocument xmlDocument, ref string errMsg, bool saveXml = false)
        {
            if (string.IsNullOrEmpty(xpath) || string.IsNullOrEmpty(xmlPath))
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            int ret = (int)EnumErrorCode.ErrorSucc;

            try
            {
                int count = 0;
                XmlNode node = null;
                xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(xmlPath);
                XmlNodeList nodeList = xmlDocument.SelectNodes(xpath);
                if (nodeList != null)
                {
                    if ((count = nodeList.Count) != 0)
                    {
                        for (int i = count; i > 0; i--)
                        {
                            node = nodeList.Item(i - 1);
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }

                if (saveXml)
                {
                    xmlDocument.Save(xmlPath);
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                ret = (int)EnumErrorCode.ErrorXml;
            }
            finally
            {
            }
            return ret;
        }

        /// <summary>
        /// Works on a document the caller already holds and changes it in place. Saving is
        /// optional, but when saveXml is true an empty savePath is rejected with
        /// ErrorNullParameters before anything is removed.
        /// </summary>
        public int RemoveXmlElement(ref XmlDocument xmlDocument, string xpath, ref string errMsg, bool saveXml = false, string savePath = "")
        {
            if (string.IsNullOrEmpty(xpath) || xmlDocument == null)
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }

            if (saveXml && string.IsNullOrEmpty(savePath))
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }

            int ret = (int)EnumErrorCode.ErrorSucc;

            try
            {
                int count = 0;
                XmlNode node = null;
                XmlNodeList nodeList = xmlDocument.SelectNodes(xpath);
                if (nodeList != null)
                {
                    if ((count = nodeList.Count) != 0)
                    {
                        for (int i = count; i > 0; i--)
                        {
                            node = nodeList.Item(i - 1);
                            node.ParentNode.RemoveChild(node);
                        }
                    }
                }

                if (saveXml)
                {
                    xmlDocument.Save(savePath);
                }
            }
            catch (Exception e)
            {
                errMsg = e.Message;
                ret = (int)EnumErrorCode.ErrorXml;
            }
            finally
            {
            }
            return ret;
        }

        /// <summary>
        /// 将xml文件的内容与另一个另一个xml文件融合
        /// </summary>
        /// <param name="dstXmlPath">目标xml位置</param>
        /// <param name="srcXmlPath">要被融合xml位置</param>
        /// <param name="removeKeys">是否去掉某些节点，默认为false，不删除</param>
        /// <param name="xpath">删除节点路径</param>
        /// <param name="errMsg">错误信息</param>
        public int CombineXml(string dstXmlPath, string srcXmlPath, ref string errMsg, bool removeKeys = false, string xpath = "")
        {
            // Both paths must be non-empty and both files must exist; otherwise
            // ErrorNullParameters (1) or ErrorFileNotExists (2) is returned before any loading.
            if (string.IsNullOrEmpty(dstXmlPath) || string.IsNullOrEmpty(srcXmlPath))
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            int ret;
            if (!System.IO.File.Exists(dstXmlPath) || !System.IO.File.Exists(srcXmlPath))
            {
                errMsg = EnumErrorCode.ErrorFileNotExists.ToString();
                return (int)EnumErrorCode.ErrorFileNotExists;
            }
            try
            {
                XmlDocument dstXmlDoc = new XmlDocument();
                dstXmlDoc.XmlResolver = null;
                dstXmlDoc.Load(dstXmlPath);
                XmlDocument srcXmlDoc = new XmlDocument();
                srcXmlDoc.XmlResolver = null;
                srcXmlDoc.Load(srcXmlPath);

                // Only a zero result saves the merged document over dstXmlPath. Any other result
                // leaves that file untouched and puts a fixed message before errMsg. A load
                // failure of either file lands in the catch as ErrorXml (8).
                if ((ret = CombineXml(ref dstXmlDoc, srcXmlDoc, ref errMsg, removeKeys, xpath)) != (int)EnumErrorCode.ErrorSucc)
                {
                    errMsg = "融合xml出错!\r" + errMsg;
                }
                else
                {
                    dstXmlDoc.Save(dstXmlPath);
                }
            }
            catch (Exception ex)
            {
                ret = (int)EnumErrorCode.ErrorXml;
                errMsg = ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// 将xml文件的内容与另一个另一个xml文件融合
        /// </summary>
        /// <param name="dstXmlDoc">目标xmldocument</param>
        /// <param name="srcXmlDoc">要被融合的xmldocument</param>
        /// <param name="removeKeys">是否去掉某些节点，默认为false，不删除</param>
        /// <param name="xpath">删除节点路径</param>
        /// <param name="errMsg">错误信息</param>
        public int CombineXml(ref XmlDocument dstXmlDoc, XmlDocument srcXmlDoc, ref string errMsg, bool removeKeys = false, string xpath = "")
        {
            // Merges srcXmlDoc into dstXmlDoc in place. Roots are compared ignoring case, so Data
            // and DATA match. Data and Items give ErrorXmlRootNameIsnotSame (9) without setting
            // errMsg.
            if (dstXmlDoc == null || srcXmlDoc == null)
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            int ret;
            try
            {
                XmlNode xnDstRoot = dstXmlDoc.DocumentElement;
                XmlNode xnSrcRoot = srcXmlDoc.DocumentElement;
                // The loop condition can never be true, so the body runs once and break works as
                // an early exit.
                do
                {
                    if (string.Compare(xnDstRoot.Name, xnSrcRoot.Name, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        ret = (int)EnumErrorCode.ErrorXmlRootNameIsnotSame;
                        break;
                    }
                    // Pruning runs on the destination before the copy, so xpath removes only nodes
                    // that were already there, never the merged ones. With removeKeys true, an
                    // empty xpath fails with ErrorNullParameters.
                    if (removeKeys)
                    {
                        //删除要解析的节点
                        ret = RemoveXmlElement(ref dstXmlDoc, xpath, ref errMsg);
                        if (ret != (int)EnumErrorCode.ErrorSucc)
                        {
                            break;
                        }
                    }
                    ret = CombineXmlBase(ref dstXmlDoc, srcXmlDoc, ref errMsg);
                } while (ret == (int)EnumErrorCode.ErrorSucc && ret != (int)EnumErrorCode.ErrorSucc);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ret = (int)EnumErrorCode.ErrorOther;
            }
            return ret;
        }

        /// <summary>
        /// xml基本的融合操作
        /// </summary>
        public int CombineXmlBase(ref XmlDocument dstXmlDoc, XmlDocument srcXmlDoc, ref string errMsg)
        {
            // Copies each child element of the source root into a new element of the destination
            // document, with the same name, namespace URI and attribute values, appended at the
            // end of the destination root. Only the child itself and its attributes are copied;
            // its text and its own children are not. Example: src <R><Record a="1"/></R> merged
            // into dst <R><Record a="0"/></R> gives two Record elements, in order a=0, a=1.
            if (dstXmlDoc == null || srcXmlDoc == null)
            {
                errMsg = EnumErrorCode.ErrorNullParameters.ToString();
                return (int)EnumErrorCode.ErrorNullParameters;
            }
            int ret = (int)EnumErrorCode.ErrorSucc;
            XmlNode xnDstRoot = dstXmlDoc.DocumentElement;
            XmlNode xnSrcRoot = srcXmlDoc.DocumentElement;
            try
            {
                do
                {
                    // Repeats the root-name check, so a direct call with mismatched roots also
                    // returns ErrorXmlRootNameIsnotSame.
                    if (string.Compare(xnDstRoot.Name, xnSrcRoot.Name, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        ret = (int)EnumErrorCode.ErrorXmlRootNameIsnotSame;
                        break;
                    }

                    foreach (XmlNode xnSrcNode in xnSrcRoot.ChildNodes)
                    {
                        // Comments, text and CDATA have no attributes and are not copied.
                        if (xnSrcNode.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        // A node owned by another document cannot be appended directly, so each
                        // one is rebuilt with the destination document as owner.
                        XmlNode xnNewNode = dstXmlDoc.CreateNode(XmlNodeType.Element, xnSrcNode.Name, xnSrcNode.NamespaceURI);
                        //节点属性相继导入新节点中
                        foreach (XmlAttribute xAttr in xnSrcNode.Attributes)
                        {
                            XmlAttribute newAttr = dstXmlDoc.CreateAttribute(xAttr.Name);
                            newAttr.Value = xAttr.Value;
                            xnNewNode.Attributes.Append(newAttr);
                        }
                        //最后把源xml文件里的Record节点追加到dest xml文件的节点
                        xnDstRoot.AppendChild(xnNewNode);
                    }

                } while (ret != (int)EnumErrorCode.ErrorSucc);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                ret = (int)EnumErrorCode.ErrorOther;
            }
            return ret;
        }
    }
}
