namespace EduOfficeUpdateTool.Entitys
{
    public class EduConfigs
    {
        public EduConfigs()
        {
            
        }


        /// <summary>
        /// 间隔周期
        /// </summary>
        public static string UpdateInterval = "5";

        /// <summary>
        /// 云端版本配置文件
        /// </summary>
        public static string VersionConfigName = "index.txt";

        /// <summary>
        /// 版本文件版本分隔符
        /// </summary>
        public static string VersionSplitMark = ":";

        /// <summary>
        /// word的进程名
        /// </summary>
        public static string WordExeName = "WinWord.exe";

        /// <summary>
        /// ppt的进程名
        /// </summary>
        public static string PptExeName = "PowerPnt.exe";

        /// <summary>
        /// Office的产品结构文件
        /// </summary>
        public static string DsProduct_Office = "DsProduct_Office.xml";

        /// <summary>
        /// Office的数据结构文件
        /// </summary>
        public static string DsStructureForOffice = "DsStructureForOffice.xml";

        /// <summary>
        /// office中插件的版本号名称
        /// </summary>
        public static string VersionCodeName = "VersionCode";

        /// <summary>
        /// office中的office版本号名称
        /// </summary>
        public static string OfficeVersionName = "OfficeVersion";

        /// <summary>
        /// Offic2010的插件名称
        /// </summary>
        public static string Office10Name = "DSCloudVersionOFFICEAddin2010V1";

        /// <summary>
        /// Offic2007的插件名称
        /// </summary>
        public static string Office07Name = "DSCloudVersionOFFICEAddin2007V1";

        ///  <summary>
        ///  更新工具包的GUID
        ///  </summary>
        public static string UpdatePackageGuid = "ABE45C05-D4A0-42EF-88F0-48E2EB486E42";
    }
}
