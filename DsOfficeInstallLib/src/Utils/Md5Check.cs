/*
 * The md5 check DownloadCheck asks for; it hands on to FileHelper.IsValidFile.
 */
using AnyToXml.Utils;

namespace DsOfficeInstallLib.Utils
{
    internal class Md5Check
    {
        public bool IsValidFile(string filePath, string md5)
        {
            return FileHelper.IsValidFile(filePath, md5);
        }
    }
}
