/*
 * Download contract with three overloads: two return numeric status codes, and the plain
 * remote-to-local copy returns success as a bool.
 */
namespace DsOfficeInstallLib.FileDownload
{
    internal abstract class FileDownloadBehavior
    {
        public abstract int DownloadFile(string host, string port, string baseUrl, string fileUrl, string storagePath, string md5);
        public abstract int DownloadFile(string fileUrl, string storagePath, string md5);
        public abstract bool DownloadFile(string remotePath, string localPath);
    }
}
