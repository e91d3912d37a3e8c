/*
 * Implements downloading over HTTP in three ways. The raw-socket overload connects to an IPv4 host
 * and sends a hand-built GET request. The checked overload uses a hash sidecar next to the target,
 * through DownloadCheck, to skip finished files, resume partial ones with a byte range, or
 * restart. The plain overload copies a URL to a local file. Both web-request overloads route https
 * through a certificate callback on ServicePointManager, disable the proxy and stream the body in
 * 32 KiB chunks.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace DsOfficeInstallLib.FileDownload
{
    class HttpDownload : FileDownloadBehavior
    {
        /// <summary>
        /// Returns -1 when any argument except md5 is empty. Only SocketException becomes -1. A
        /// host that is not an IP literal, or a non-numeric port, throws out of this method.
        /// </summary>
        public override int DownloadFile(string host, string port, string baseUrl, string fileUrl, string storagePath, string md5)
        {
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(port) || string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(fileUrl) || string.IsNullOrEmpty(storagePath))
            {
                return -1;
            }

            var ret = 0;
            Socket clientSocket = null;
            IPAddress ipAddress = null;
            IPEndPoint remoteEndPoint = null;
            var remoteUrl = string.Empty;
            var postMsg = string.Empty;
            FileStream fs = null;

            try
            {
                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                ipAddress = IPAddress.Parse(host);
                remoteEndPoint = new IPEndPoint(ipAddress, Convert.ToInt32(port));
                clientSocket.Connect(remoteEndPoint);
                // Example: baseUrl "cloud" and fileUrl "a.png" give the request path
                // "/cloud/a.png".
                remoteUrl = string.Format("/{0}/{1}", baseUrl, fileUrl);
                postMsg = string.Format("GET {0} http/1.1\r\nHost: http://{1}:{2}/{3}/{4}\r\nUser-Agent: Mozilla/5.0 (Windows NT 6.1; WOW64; rv:23.0) Gecko/20100101 Firefox/23.0\r\nAccept: text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8\r\nAccept-Language: en-US,en;q=0.5\r\nAccept-Encoding: gzip, deflate\r\nConnection: keep-alive\r\nCache-Control: max-age=0\r\n\r\n", remoteUrl,
                    host, port, baseUrl, fileUrl);
                var buffer = Encoding.UTF8.GetBytes(postMsg);
                var length = buffer.Length;
                var bytesSent = 0;
                // Returns 0 once Send completes; the socket is closed in finally either way.
                clientSocket.Send(buffer, bytesSent, length - bytesSent, SocketFlags.None);
            }
            catch (SocketException)
            {
                ret = -1;
            }
            finally
            {
                if (clientSocket != null)
                {
                    if (clientSocket.Connected)
                    {
                        clientSocket.Close();
                    }
                    clientSocket.Dispose();
                }

                if (fs != null)
                {
                    fs.Flush();
                    fs.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns -2 for an empty argument and 0 when the file is already valid or has been fully
        /// received with the expected hash. Any failure, a wrong hash included, returns -1.
        /// </summary>
        public override int DownloadFile(string fileUrl, string storagePath, string md5)
        {
            if (string.IsNullOrEmpty(fileUrl) || string.IsNullOrEmpty(storagePath) || string.IsNullOrEmpty(md5))
            {
                return -2;
            }

            var ret = 0;
            FileStream fs = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            Stream httpWebResponseStream = null;
            var downloadBuffer = new Byte[32768];
            var bytesSize = 0;
            long addContentBytes = 0;
            // The sidecar holds the expected hash while a download is in progress. It is deleted
            // after the body has been read, so a leftover sidecar marks an interrupted transfer.
            var md5TxtPath = storagePath + ".txt";

            try
            {
                var check = DownloadCheck.CheckFileExists(storagePath, md5TxtPath, md5);
                switch (check)
                {
                    // Fresh start, also taken when the check itself failed. The folder part before
                    // the last backslash is created, the target truncated and the sidecar written.
                    // A path with no backslash makes Substring throw, which ends in -1.
                    case -1:
                    case 0:
                    case 1:
                        if (!Directory.Exists(storagePath.Substring(0, storagePath.LastIndexOf("\\"))))
                        {
                            Directory.CreateDirectory(storagePath.Substring(0, storagePath.LastIndexOf("\\")));
                        }
                        fs = new FileStream(storagePath, FileMode.Create);
                        DownloadCheck.WriteToFile(md5TxtPath, md5);
                        break;
                    // Resume: the byte count already on disk becomes the range start. For example,
                    // 10000 bytes present requests bytes 10000 onward and appends them.
                    case 2:
                        fs = new FileStream(storagePath, FileMode.Open, FileAccess.Write);
                        fs.Seek(0, SeekOrigin.End);
                        addContentBytes = fs.Position;
                        break;
                    // Mismatched data is discarded, and the sidecar is rewritten with the new
                    // hash.
                    case 3:
                        fs = new FileStream(storagePath, FileMode.Create, FileAccess.Write);
                        DownloadCheck.WriteToFile(md5TxtPath, md5);
                        break;
                    // Already valid: returns 0 without any network request.
                    case 4:
                        return ret;
                }

                if (fs == null)
                {
                    return -1;
                }
                // The callback is static on ServicePointManager, so it applies application-wide to
                // later https requests. https requests here use HTTP 1.0.
                if (fileUrl.ToLower().StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                    httpWebRequest = WebRequest.Create(fileUrl) as HttpWebRequest;
                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(fileUrl) as HttpWebRequest;
                }
                // A null proxy bypasses any system proxy settings.
                httpWebRequest.Proxy = null;
                // A Range header is sent only when resuming; an offset of 0 downloads the whole
                // file.
                if (addContentBytes != 0)
                    httpWebRequest.AddRange(addContentBytes);
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                httpWebResponseStream = httpWebResponse.GetResponseStream();
                while (httpWebResponseStream != null && (bytesSize = httpWebResponseStream.Read(downloadBuffer, 0, downloadBuffer.Length)) > 0)
                {
                    fs.Write(downloadBuffer, 0, bytesSize);
                }

                // The sidecar goes once the body is in; the hash is checked after the file is
                // closed, and a mismatch gives -1 (the next call then restarts with code 3).
                if (File.Exists(md5TxtPath))
                {
                    File.Delete(md5TxtPath);
                }
            }
            catch (Exception)
            {
                // On failure the sidecar stays, so a later call with the same md5 resumes from the
                // bytes already written.
                ret = -1;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Flush();
                    fs.Close();
                }

                if (httpWebResponseStream != null)
                {
                    httpWebResponseStream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            if (ret == 0 && !new Utils.Md5Check().IsValidFile(storagePath, md5))
            {
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// Accepts a certificate only when there are no SSL policy errors.
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Returns false on any exception. That includes a null path, an HTTP error status, or a
        /// missing local folder, since no folder is created here.
        /// </summary>
        public override bool DownloadFile(string remotePath, string localPath)
        {
            var ret = true;
            FileStream fs = null;
            HttpWebResponse httpWebResponse = null;
            HttpWebRequest httpWebRequest = null;
            Stream httpWebResponseStream = null;
            var downloadBuffer = new Byte[32768];
            var bytesSize = 0;

            try
            {
                if (remotePath.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                {
                    ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
                    httpWebRequest = WebRequest.Create(remotePath) as HttpWebRequest;
                    httpWebRequest.ProtocolVersion = HttpVersion.Version10;
                }
                else
                {
                    httpWebRequest = WebRequest.Create(remotePath) as HttpWebRequest;
                }
                httpWebRequest.Proxy = null;
                // The response is obtained before the local file is opened, so a failed request
                // leaves an existing local file untouched.
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                httpWebResponseStream = httpWebResponse.GetResponseStream();
                // An existing file is truncated, and a read failure after this point leaves a
                // partial file.
                fs = new FileStream(localPath, FileMode.Create, FileAccess.Write);
                while (httpWebResponseStream != null && (bytesSize = httpWebResponseStream.Read(downloadBuffer, 0, downloadBuffer.Length)) > 0)
                {
                    fs.Write(downloadBuffer, 0, bytesSize);
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Flush();
                    fs.Close();
                }

                if (httpWebResponseStream != null)
                {
                    httpWebResponseStream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return ret;
        }
    }
}
