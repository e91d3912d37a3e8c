/*
 * Decides how a download should proceed by comparing the target file and its hash sidecar file
 * with the expected hash, and writes sidecar text. CheckFileExists returns a state code that
 * HttpDownload switches on. WriteToFile records the expected hash before a fresh download starts.
 */
using System;
using System.IO;
using DsOfficeInstallLib.Utils;

namespace DsOfficeInstallLib.FileDownload
{
    internal class DownloadCheck
    {
        /// <summary>
        /// Return codes: 1 means the target is missing, and 4 means the file passes
        /// Md5Check.IsValidFile. 2 means the sidecar's first line equals md5 ignoring case but the
        /// file fails the check; the caller resumes. 3 means the sidecar differs or cannot be read,
        /// or there is no sidecar and the file fails; the caller restarts. 0 means an exception
        /// outside the sidecar read.
        /// </summary>
        public static int CheckFileExists(string storagePath, string md5Txt, string md5)
        {
            var ret = 0;
            FileStream fs = null;
            StreamReader sr = null;

            try
            {
                if (File.Exists(storagePath))
                {
                    if (File.Exists(md5Txt))
                    {
                        try
                        {
                            fs = new FileStream(md5Txt, FileMode.Open);
                            sr = new StreamReader(fs);
                            // Only the first line counts. An empty sidecar reads as null, which
                            // never equals a non-empty md5, giving 3.
                            var fileMd5 = sr.ReadLine();
                            if (string.Compare(fileMd5, md5, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                var md5Check = new Md5Check();
                                if (md5Check.IsValidFile(storagePath, md5))
                                {
                                    ret = 4;
                                }
                                else
                                {
                                    ret = 2;
                                }
                            }
                            else
                            {
                                ret = 3;
                            }
                        }
                        catch (Exception)
                        {
                            // An unreadable sidecar is treated like a mismatched one, so the
                            // caller rewrites the file from scratch.
                            ret = 3;
                        }
                    }
                    else
                    {
                        var md5Check = new Md5Check();
                        if (md5Check.IsValidFile(storagePath, md5))
                        {
                            ret = 4;
                        }
                        else
                        {
                            ret = 3;
                        }
                    }
                }
                else
                {
                    ret = 1;
                }
            }
            catch (Exception)
            {
                ret = 0;
            }
            finally
            {
                if(fs != null)
                    fs.Close();

                if(sr != null)
                    sr.Close();
            }

            return ret;
        }


        /// <summary>
        /// Returns -1 for a null or empty path or content, or when opening or writing fails, and 0
        /// otherwise. An existing file is truncated.
        /// </summary>
        public static int WriteToFile(string filePath, string content)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(content))
            {
                return -1;
            }

            var ret = 0;
            FileStream fs = null;
            StreamWriter sw = null;

            try
            {
                //创建一个用于写入的 FileStream   
                fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                //创建一个 StreamWriter 来将数据写入该 FileStream   
                sw = new StreamWriter(fs);
                //将数据写入FileStream   
                sw.Write(content);
                sw.Flush();
            }
            catch (Exception)
            {
                ret = -1;
            }
            finally
            {
                // The writer is flushed above, so a full disk gives -1; closing it closes the
                // underlying stream too, even when the buffered data still cannot be written.
                try
                {
                    if (sw != null)
                        sw.Close();

                    if (fs != null)
                        fs.Close();
                }
                catch (Exception)
                {
                    ret = -1;
                }
            }

            return ret;
        }
    }
}
