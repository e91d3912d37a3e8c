namespace EduOfficeUpdateTool.Entitys
{
    /// <summary>
    /// One installed subject: the school ID, its scheme_id (the version ID of its index.txt line)
    /// and its VersionCode.
    /// </summary>
    public class EduOfficeProductInfo
    {
        public string ID;
        public string VersionId;
        public string VersionCode;
    }
}
