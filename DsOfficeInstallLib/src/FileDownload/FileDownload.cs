/*
 * Strategy holder that forwards download requests to a FileDownloadBehavior set beforehand through
 * SetDownloadBehavior. With none set, both PerformDownload overloads return -1.
 */
using System;

namespace DsOfficeInstallLib.FileDownload
{
    internal class FileDownload
    {

        private FileDownloadBehavior _fileDownloadBehavior;

        /// <summary>
        /// A null behavior is rejected with false and leaves the current one in place.
        /// </summary>
        public bool SetDownloadBehavior(FileDownloadBehavior fdb)
        {
            if(fdb == null)
            {
                return false;
            }

            var ret = true;

            try
            {
                _fileDownloadBehavior = fdb;
            }
            catch(Exception)
            {
                ret = false;
            }

            return ret;
        }

        public FileDownloadBehavior GetDownloadBehavior()
        {
            return _fileDownloadBehavior;
        }

        public int PerformDownload(string host, string port, string baseUrl, string fileUrl, string storagePath, string md5)
        {
            if (_fileDownloadBehavior != null)
            {
                return _fileDownloadBehavior.DownloadFile(host, port, baseUrl, fileUrl, storagePath, md5);
            }
            return -1;
        }

        /// <summary>
        /// Appends extra query text with the matching separator. "a.png?x=1" with append "&amp;t=2"
        /// gives "a.png?x=1&amp;t=2". "a.png" with "t=2" gives "a.png?t=2".
        /// </summary>
        public int PerformDownload(string fileUrl, string storagePath, string md5, string append = "")
        {
            string fileFullUrl = fileUrl;
            if (!string.IsNullOrEmpty(append))
            {
                if (fileFullUrl.IndexOf("?", StringComparison.Ordinal) != -1)
                {
                    fileFullUrl = fileFullUrl + "&" + (append.StartsWith("&") ? append.Substring(1) : append);
                }
                else
                {
                    fileFullUrl = fileFullUrl + "?" + (append.StartsWith("?") ? append.Substring(1) : append);
                }
            }

            if (_fileDownloadBehavior != null)
            {
                // A non-empty md5 selects the checked, resumable download and returns its code.
                // Otherwise the plain download's true or false becomes 0 or -1.
                if(!string.IsNullOrEmpty(md5))
                {
                    return _fileDownloadBehavior.DownloadFile(fileFullUrl, storagePath, md5);
                }
                else
                {
                    return _fileDownloadBehavior.DownloadFile(fileFullUrl, storagePath)?0:-1;
                }              
            }
            return -1;
        }
    }
}
