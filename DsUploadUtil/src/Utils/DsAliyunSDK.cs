using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace DsUploadUtil.Utils
{
    public class DsAliyunSDK
    {
        /// <summary>
        /// Set only by the constructor from get_OSSInfo's result, and checked by callers before
        /// uploading.
        /// </summary>
        private bool _succGetInfo;

        #region 属性
        /// <summary>
        /// The same value goes into each signed string and into the Content-Type header; the two
        /// must match for the service to accept the signature.
        /// </summary>
        private string contentType = "application/octet-stream";
        private string _SignatureURL = "";
        public string SignatureURL
        {
            get
            {
                return _SignatureURL;
            }
            set
            {
                _SignatureURL = value;
            }
        }

        private string _OssInfoURL = "";
        public string OssInfoURL
        {
            get
            {
                return _OssInfoURL;
            }
            set
            {
                _OssInfoURL = value;
            }
        }

        private string _OSSAccessKeyId = "";
        public string OSSAccessKeyId
        {
            get
            {
                return _OSSAccessKeyId;
            }
            set
            {
                _OSSAccessKeyId = value;
            }
        }

        private string _host = "";
        public string Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        private string _bucketName = "";
        public string BucketName
        {
            get
            {
                return _bucketName;
            }
            set
            {
                _bucketName = value;
            }
        }

        public bool SuccGetInfo
        {
            get
            {
                return _succGetInfo;
            }
            set
            {
                _succGetInfo = value;
            }
        }

        #endregion
        /// <summary>
        /// An empty host or base URI leaves the matching fields empty. With no base URI, OssInfoURL
        /// stays empty, WebRequest.Create throws inside get_OSSInfo, and SuccGetInfo ends false.
        /// Example: base B gives B/uploadres/getSignature and B/uploadres/getOssInfo.
        /// </summary>
        public DsAliyunSDK(string host = "", string ossActionBaseURI = "")
        {
            if (host != "")
            {
                this.Host = host;
            }
            if (ossActionBaseURI != "")
            {
                this.SignatureURL = ossActionBaseURI + "/uploadres/getSignature";
                this.OssInfoURL = ossActionBaseURI + "/uploadres/getOssInfo";
            }
            string errMsg = String.Empty;
            // Building an instance therefore does network I/O; the error text is discarded, and
            // only SuccGetInfo records the outcome.
            if (this.get_OSSInfo(ref errMsg) != 0)
            {
                this.SuccGetInfo = false;
            }
            else
            {
                this.SuccGetInfo = true;
            }
        }

        /// <summary>
        /// 小于1G文件上传接口
        /// </summary>
        /// <param name="localFile"></param>
        /// <param name="targetObject"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool uploadFile(string localFile, string targetObject, ref string errMsg)
        {
            // The opened file's length decides the path: more than 1,073,741,824 bytes goes to the
            // multipart upload, while anything up to that is sent in a single PUT below.
            FileStream fileStream = new FileStream(localFile, FileMode.Open, FileAccess.Read);
            if (fileStream.Length > 1024 * 1024 * 1024)
            {
                fileStream.Close();
                if (this.uploadLargeFile(localFile, targetObject, ref errMsg))
                {
                    return true;
                }
                return false;
            }

            // The signing server receives the string to sign in two halves: the verb, an empty
            // Content-MD5 and the content type before, and /bucket/object after. The server
            // returns the date it signed through signatureTime.
            string policy_head = string.Format("PUT\n{0}\n{1}\n", "", this.contentType);
            string policy_foot = string.Format("\n/{0}/{1}", this._bucketName, targetObject);
            string signatureTime = "";
            string signature = this.get_signature(policy_head, policy_foot, ref signatureTime);

            string remoteUrl = string.Format("http://{0}.{1}/{2}", this._bucketName, this._host, targetObject);
            var httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(remoteUrl);
            httpWebRequest.ContentLength = fileStream.Length;
            httpWebRequest.KeepAlive = false;
            // The Date header must equal the date the server signed, so its DateTime text is
            // parsed here; a missing or unparsable value makes DateTime.Parse throw.
            httpWebRequest.Date = DateTime.Parse(signatureTime);
            httpWebRequest.Method = "PUT";
            httpWebRequest.ContentType = this.contentType;

            // The single-string Headers.Add overload splits at the first colon, producing an
            // Authorization header of the form OSS <key id>:<signature>.
            httpWebRequest.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

            Stream requestStream = httpWebRequest.GetRequestStream();

            // The file is copied in 1 MiB buffers, stopping after the first short read. Example: a
            // 2.5 MiB file goes as 1 MiB, 1 MiB, then 0.5 MiB; an exact 2 MiB file ends with a
            // zero-byte write.
            int bufferSize = 1048576;

            byte[] buffer = new byte[bufferSize];
            long bytesRead = 0;
            do
            {
                bytesRead = fileStream.Read(buffer, 0, bufferSize);
                requestStream.Write(buffer, 0, (int)bytesRead);
            }
            while (bytesRead >= bufferSize);

            fileStream.Close();
            requestStream.Close();

            string Etag = "";

            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // On an HTTP error the service's error body is returned through errMsg, and the
                // call reports false; with no response (no connection) the message is returned.
                Stream receiveStream = ex.Response == null ? null : ex.Response.GetResponseStream();
                string http_result = receiveStream == null ? ex.Message : this.get_httpResult(receiveStream);
                errMsg = http_result;
                return false;
            }

            Etag = httpWebResponse.Headers.Get("ETag");
            httpWebResponse.Close();

            // An empty ETag value reports false without setting any error message.
            if (Etag == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 大于1G文件上传接口
        /// </summary>
        /// <param name="localFile"></param>
        /// <param name="targetObject"></param>
        /// <returns></returns>
        public bool uploadLargeFile(string localFile, string targetObject, ref string errMsg)
        {
            var fileInfo = new FileInfo(localFile);
            //获取文件大小
            var fSize = fileInfo.Length;

            string uploadIdErrMsg = "";
            // On failure get_uploadID writes the service's error text into its ref argument, here
            // uploadIdErrMsg, which is then copied to errMsg.
            var uploadID = this.get_uploadID(targetObject, ref uploadIdErrMsg);

            if (uploadID == "")
            {
                errMsg = uploadIdErrMsg;
                return false;
            }

            // Parts are 2,097,152 bytes, and the part count is the file size divided by that,
            // rounded up. Example: 1,073,741,825 bytes gives 513 parts, the last covering only
            // byte 1,073,741,824.
            Int64 blockMaxSize = (Int64)1024 * 1024 * 2;//初始分片大小为2M

            double dFSize = Convert.ToDouble(fSize);
            double dBlockMaxSize = Convert.ToDouble(blockMaxSize);

            //根据文件大小和分块大小获得分块数量
            int partCount = Convert.ToInt32(Math.Ceiling(dFSize / dBlockMaxSize));


            //定义一个临时变量,存储每一块的返回头部(含Etag)
            string tempEtag = "";

            //分块给xmlEtag 赋值 
            var upXml = new XmlDocument();
            upXml.LoadXml("<CompleteMultipartUpload/>");
            var root = upXml.SelectSingleNode("CompleteMultipartUpload");

            // retries is an allowance shared by the whole upload, not reset per part. Each failed
            // part decrements it and retries the same index, and the third failure overall aborts
            // with the last error text.
            var retries = 3;
            for (var i = 0; i < partCount; i++)
            {
                //生成分块起始和结束位置
                var startPos = i * blockMaxSize;
                // Byte ranges are inclusive: part i covers i*2 MiB through (i+1)*2 MiB - 1,
                // clamped to the file's last byte.
                var endPos = ((i + 1) * blockMaxSize) - 1;
                if (endPos > (fSize - 1))
                {
                    endPos = fSize - 1;
                }

                // Receives uploadPart's error text on failure and feeds errMsg if the retries run
                // out.
                string partErrMsg = "";
                //上传一个块 
                bool flag = uploadPart(localFile, targetObject, uploadID, i, startPos, endPos, ref tempEtag, ref partErrMsg);

                if (!flag)
                {
                    i--;
                    retries--;
                    if (retries == 0)
                    {
                        errMsg = partErrMsg;
                        return false;
                    }
                }
                else
                {
                    #region 获得分块xml值
                    // Each successful part appends
                    // <Part><PartNumber>i+1</PartNumber><ETag>…</ETag></Part>, so the numbering
                    // matches the 1-based partNumber that uploadPart sent, in ascending order.
                    var xePart = upXml.CreateElement("Part");
                    var xePartNumber = upXml.CreateElement("PartNumber");
                    xePartNumber.InnerText = (i + 1).ToString();
                    var xeETag = upXml.CreateElement("ETag");
                    xeETag.InnerText = tempEtag;

                    xePart.AppendChild(xePartNumber);
                    xePart.AppendChild(xeETag);
                    root.AppendChild(xePart);
                    #endregion 
                }
            }



            //上传分块内容 
            var ms = new MemoryStream();
            // The document is written to memory as indented UTF-8 XML, and the stream is rewound
            // to position 0 so the reader starts at the beginning.
            var xw = new XmlTextWriter(ms, Encoding.UTF8);
            xw.Formatting = Formatting.Indented;
            upXml.Save(xw);
            //转换字符串
            var sr = new StreamReader(ms, Encoding.UTF8);
            ms.Position = 0;
            var uploadXml = sr.ReadToEnd();
            sr.Close();
            ms.Close();

            string completeErrMsg = "";
            // completeUpload writes its ref argument only on an HTTP error, so any text in
            // completeErrMsg means failure; the ETag it returns is not used.
            completeUpload(targetObject, uploadID, fSize, uploadXml, ref completeErrMsg);
            if (completeErrMsg != "")
            {
                errMsg = completeErrMsg;
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取uploadID
        /// </summary>
        /// <param name="targetObject"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public string get_uploadID(string targetObject, ref string errMsg)
        {
            // Starts a multipart upload with POST /<object>?uploads. It returns the UploadId from
            // the XML reply, or an empty string on an HTTP error, with the error body in errMsg.
            string uploadID = "";

            string responseUri = "uploads";
            string tempUrl = string.Format("http://{0}.{1}/{2}?{3}", this._bucketName, this._host, targetObject, responseUri);
            var httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(tempUrl);
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = contentType;

            // This literal equals contentType, and the ?uploads sub-resource is part of the signed
            // resource in policy_foot.
            string policy_head = "POST\n\napplication/octet-stream\n";
            string policy_foot = string.Format("\n/{0}/{1}?uploads", this._bucketName, targetObject);
            string signatureTime = "";
            string signature = this.get_signature(policy_head, policy_foot, ref signatureTime);

            httpWebRequest.Date = DateTime.Parse(signatureTime);
            httpWebRequest.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException ex)
            {
                Stream receiveStream = ex.Response == null ? null : ex.Response.GetResponseStream();
                string http_result = receiveStream == null ? ex.Message : this.get_httpResult(receiveStream);
                errMsg = http_result;
                return "";
            }

            Stream httpResponseStream = httpWebResponse.GetResponseStream();
            string responseResult = this.get_httpResult(httpResponseStream);
            httpWebResponse.Close();

            // Empty when the reply lacks the UploadId element, which uploadLargeFile treats as
            // failure.
            uploadID = this.getTextFromXml(responseResult, "//InitiateMultipartUploadResult/UploadId");

            return uploadID;
        }

        /// <summary>
        /// 上传分块
        /// </summary>
        /// <param name="localFile"></param>
        /// <param name="targetObject"></param>
        /// <param name="uploadID"></param>
        /// <param name="partNum"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <param name="ETag"></param>
        /// <returns></returns>
        public bool uploadPart(string localFile, string targetObject, string uploadID, int partNum, long startPos, long endPos, ref string ETag, ref string errMsg)
        {
            // The range header text is both added to the request and placed in the signed string
            // ahead of the resource, so the signature covers it.
            string partPos = string.Format("x-oss-copy-source-range:bytes={0}-{1}", startPos, endPos);
            string policy_head = string.Format("PUT\n{0}\n{1}\n", "", this.contentType);

            // Part numbers sent to the service are 1-based: partNum 0 becomes partNumber=1, in
            // both the signed resource and the URL.
            string policy_foot = string.Format("\n{0}\n/{1}/{2}?partNumber={3}&uploadId={4}", partPos, this._bucketName, targetObject, partNum + 1, uploadID);
            string signatureTime = "";
            string signature = this.get_signature(policy_head, policy_foot, ref signatureTime);

            string tempUrl = string.Format("http://{0}.{1}/{2}?partNumber={3}&uploadId={4}", this._bucketName, this._host, targetObject, partNum + 1, uploadID);
            var httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(tempUrl);
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Method = "PUT";
            httpWebRequest.ContentType = contentType;
            httpWebRequest.Date = DateTime.Parse(signatureTime);

            httpWebRequest.Headers.Add(partPos);
            httpWebRequest.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);

            Stream requestStream = httpWebRequest.GetRequestStream();

            var fileStream = new FileStream(localFile, FileMode.Open, FileAccess.Read);
            int bufferSize = 1048576;
            byte[] buffer = new byte[bufferSize];
            // Reading starts at startPos in 1 MiB buffers until Position passes endPos. Example:
            // for range 0–2,097,151, it reads 1,048,576 bytes twice, and the loop ends after the
            // second read.
            fileStream.Position = startPos;
            long bytesRead = 0;
            do
            {
                var chunkStart = fileStream.Position;
                bytesRead = fileStream.Read(buffer, 0, bufferSize);
                if (fileStream.Position > endPos)
                {
                    // Trims a read that crosses endPos down to the bytes inside the range.
                    // Example: the one-byte last part gives 1,073,741,824 - 1,073,741,824 + 1 = 1.
                    bytesRead = endPos - chunkStart + 1;
                }
                requestStream.Write(buffer, 0, (int)bytesRead);

            }
            while (bytesRead >= bufferSize && fileStream.Position <= endPos);

            fileStream.Close();
            requestStream.Close();

            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException ex)
            {
                Stream receiveStream = ex.Response == null ? null : ex.Response.GetResponseStream();
                string http_result = receiveStream == null ? ex.Message : this.get_httpResult(receiveStream);
                errMsg = http_result;
                return false;
            }
            // The part's ETag goes back to uploadLargeFile for the completion XML.
            ETag = httpWebResponse.Headers.Get("ETag");
            httpWebResponse.Close();

            if (ETag == "")
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Sends the part list with POST ?uploadId=…. It returns null on an HTTP error, with errMsg
        /// set; otherwise it returns the text of the first CopyPartResult/ETag node, or an empty
        /// string when there is none.
        /// </summary>
        public string completeUpload(string targetObject, string uploadID, long fSize, string uploadXml, ref string errMsg)
        {

            //Post请求
            string policy_head = string.Format("POST\n{0}\n{1}\n", "", this.contentType);
            string policy_foot = string.Format("\n/{0}/{1}?uploadId={2}", this._bucketName, targetObject, uploadID);
            string signatureTime = "";
            string signature = this.get_signature(policy_head, policy_foot, ref signatureTime);

            string remoteUrl = string.Format("http://{0}.{1}/{2}?&uploadId={3}", this._bucketName, this._host, targetObject, uploadID);
            var httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(remoteUrl);
            httpWebRequest.Timeout = 30000;
            httpWebRequest.UserAgent =
                "User-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
            httpWebRequest.Accept = "*/*";
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Date = DateTime.Parse(signatureTime);
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = contentType;
            httpWebRequest.Headers.Add("Authorization:OSS " + this.OSSAccessKeyId + ":" + signature);
            httpWebRequest.Proxy = null;
            // This setting is process-wide and applies to service points created afterward, not
            // only to this request.
            ServicePointManager.DefaultConnectionLimit = 50;

            // The XML is encoded with Encoding.Default, the system's ANSI code page, and
            // ContentLength is set from those bytes.
            var tempData = System.Text.Encoding.Default.GetBytes(uploadXml);
            httpWebRequest.ContentLength = tempData.Length;

            Stream httpStreamRequest = httpWebRequest.GetRequestStream();
            httpStreamRequest.Write(tempData, 0, tempData.Length);
            httpStreamRequest.Close();

            HttpWebResponse httpWebResponse = null;
            try
            {
                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (WebException ex)
            {
                Stream receiveStream = ex.Response == null ? null : ex.Response.GetResponseStream();
                string http_result = receiveStream == null ? ex.Message : this.get_httpResult(receiveStream);
                errMsg = http_result;
                return null;
            }
            Stream streamResponse = httpWebResponse.GetResponseStream();
            string responseResult = this.get_httpResult(streamResponse);
            httpWebResponse.Close();

            var xmlResponse = new XmlDocument();
            // LoadXml throws if the success body is not XML, and nothing here catches that.
            xmlResponse.LoadXml(responseResult);
            XmlNodeList xmlNodes = xmlResponse.SelectNodes("//CopyPartResult");
            string ETag;
            if (xmlNodes.Count > 0)
            {
                var resultNode = xmlNodes[0];
                var etagNode = resultNode.SelectSingleNode("ETag");
                ETag = etagNode.InnerText;
            }
            else
            {
                return "";
            }
            return ETag;
        }

        /// <summary>
        /// 从XML转txt
        /// </summary>
        /// <param name="xmlStr">待分析的XML字符串</param>
        /// <param name="nodePath">节点的路径</param>
        /// <returns>取到的文本</returns>
        private string getTextFromXml(string xmlStr, string nodePath)
        {
            // Returns the InnerText of the first node matched by the XPath, or an empty string
            // when none match; malformed XML throws from LoadXml.
            string text = "";
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlStr);
            var nodes = xmlDoc.SelectNodes(nodePath);

            if (nodes.Count > 0)
            {
                var node = nodes[0];
                text = node.InnerText;
            }
            else
            {
                return "";
            }

            return text;
        }

        /// <summary>
        /// 将返回值相应流转为返回字符串
        /// </summary>
        /// <param name="receiveStream">接收到的流</param>
        /// <returns>流转换后的字符串</returns>
        private string get_httpResult(Stream receiveStream)
        {
            // Reads the whole stream as UTF-8 in 256-character chunks, then closes the reader,
            // which also closes the underlying stream.
            Encoding encode = Encoding.GetEncoding("utf-8");
            var readStream = new StreamReader(receiveStream, encode);

            Char[] read = new Char[256];
            int count = readStream.Read(read, 0, 256);

            string result = "";
            while (count > 0)
            {
                result += new string(read, 0, count);
                count = readStream.Read(read, 0, 256);
            }

            readStream.Close();
            return result;

        }

        /// <summary>
        /// 获取OSS的公钥和bucket名称
        /// </summary>
        /// <param name="errMsg">错误信息，为空表示成功</param>
        /// <returns>0成功，-1失败</returns>
        public int get_OSSInfo(ref string errMsg)
        {
            // Returns 0 when the GET succeeds and -1 on any exception, appending the exception
            // message to errMsg.
            int ret = 0;

            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            Stream httpResponseStream = null; 
            var result = String.Empty;
            try
            {
                httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(OssInfoURL);
                httpWebRequest.KeepAlive = false;
                httpWebRequest.Method = "GET";
                httpWebRequest.Proxy = null;
                httpWebResponse = (httpWebRequest.GetResponse() as HttpWebResponse);
                httpResponseStream = httpWebResponse.GetResponseStream();
                // The body is read and discarded; the key id and bucket come from the ID and
                // bucket response headers, and a missing header sets the property to null without
                // causing a failure.
                result = get_httpResult(httpResponseStream);
                OSSAccessKeyId = httpWebResponse.Headers["ID"];
                BucketName = httpWebResponse.Headers["bucket"];
            }
            catch (Exception e)
            {
                errMsg = errMsg + e.Message;
                ret = -1;
            }
            finally
            {
                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// 获得签名
        /// </summary>
        ///  <param name="policy_head">签名策略的前半部分</param>
        ///  <param name="policy_foot">签名策略的后半部分</param>
        ///  <param name="signatureTime">签名时间</param>
        /// <returns>签名</returns>
        private string get_signature(string policy_head, string policy_foot, ref string signatureTime, bool isUtf8 = false)
        {

            // Posts the two halves url-encoded as the form fields policy_pre and policy_next. The
            // signature comes from the Signature response header and the signing date from
            // DateTime; network errors propagate to the caller.
            var httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(SignatureURL);
            httpWebRequest.KeepAlive = false;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            string postData = "policy_pre=" + Uri.EscapeDataString(policy_head) + "&policy_next=" + Uri.EscapeDataString(policy_foot);
            Stream requestStream = httpWebRequest.GetRequestStream();
            byte[] postdatabytes = Encoding.UTF8.GetBytes(postData);
            requestStream.Write(postdatabytes, 0, postdatabytes.Length);
            requestStream.Close();

            var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            var httpResponseStream = httpWebResponse.GetResponseStream();
            string result = get_httpResult(httpResponseStream);

            string signature = httpWebResponse.Headers["Signature"];
            // This is the server's date text, later parsed into each request's Date header.
            signatureTime = httpWebResponse.Headers["DateTime"];
            httpWebResponse.Close();
            return signature;
        }

    }

}
