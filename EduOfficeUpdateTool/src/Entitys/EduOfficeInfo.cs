/*
 * What the update tool knows of this machine: the school and version ids it was started with, the
 * add-in's OfficeVersion and the subjects (DsProduct_Office.xml), and the folders it installs to.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EduOfficeUpdateTool.Entitys
{
    public class EduOfficeInfo
    {
        public bool SuccGetInfo;
        public string Id;
        public string VersionId;
        public string OfficeVersionCode;
        public List<EduOfficeProductInfo> ProductInfos = new List<EduOfficeProductInfo>();

        /// <summary>AppData\DsCloudProduct1.0\</summary>
        public string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DsCloudProduct1.0\\";
        /// <summary>AppData\DsCloudProduct1.0\AddIn\</summary>
        public string AddInPath;
        /// <summary>AppData\DsCloudProduct1.0\Office\</summary>
        public string ResourcePath;

        public EduOfficeInfo()
        {
            AddInPath = AppDataPath + "AddIn\\";
            ResourcePath = AppDataPath + "Office\\";
        }

        /// <summary>
        /// Reads the add-in's version (the root OfficeVersion of DsProduct_Office.xml); 0 ok.
        /// </summary>
        public int GetInfo(ref string err)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(AppDataPath + EduConfigs.DsProduct_Office);
                OfficeVersionCode = doc.DocumentElement.GetAttribute(EduConfigs.OfficeVersionName);
                SuccGetInfo = true;
                return 0;
            }
            catch (Exception e)
            {
                err = e.Message;
                return 1;
            }
        }

        /// <summary>
        /// Keeps the school id and version id the tool was started with; mode is not read.
        /// </summary>
        public int SetInfo(string id, string versionId, string mode, ref string err)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(versionId))
            {
                err = "id or versionId is empty";
                return 1;
            }
            Id = id;
            VersionId = versionId;
            return 0;
        }

        /// <summary>
        /// Fills ProductInfos from the /DsProduct/product nodes (scheme_id, VersionCode).
        /// </summary>
        public int GetProductInfo(string productXmlName, ref string err)
        {
            try
            {
                var doc = new XmlDocument();
                doc.Load(AppDataPath + productXmlName);
                ProductInfos.Clear();
                foreach (XmlElement node in doc.SelectNodes("/DsProduct/product"))
                {
                    ProductInfos.Add(new EduOfficeProductInfo
                    {
                        ID = Id,
                        VersionId = node.GetAttribute("scheme_id"),
                        VersionCode = node.GetAttribute(EduConfigs.VersionCodeName)
                    });
                }
                return 0;
            }
            catch (Exception e)
            {
                err = e.Message;
                return 1;
            }
        }
    }
}
