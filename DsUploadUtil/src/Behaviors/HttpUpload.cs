/*
 * Implements the upload contract over HTTP and object storage. The URL overload posts the
 * extraInfos text as a UTF-8 form body and returns the response text through result. The two
 * storage overloads go through DsAliyunSDK; the host/baseUrl one builds a client and then calls
 * the client overload. Each returns 0 on success and a nonzero code otherwise, and the storage
 * overloads append error text to errMsg rather than replacing it.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using DsUploadUtil.Utils;

namespace DsUploadUtil.Behaviors
{
    public class HttpUpload : UploadBehavior
    {
        public override int Upload(string url, string filePath, 
                            ref string errorMessage, ref string result,
                            string extraInfos = "", bool useCookie = false, string cookie = "")
        {
            // An empty or null extraInfos returns 4 before any request is made, and errorMessage
            // is left untouched.
            if (string.IsNullOrEmpty(extraInfos))
            {
                return 4;
            }
            var ret = 0;

            FileStream fileStream = null;
            {
                HttpWebResponse httpWebResponse = null;
                Stream requestStream = null;
                Stream responseStream = null;
                try
                {
                    #region create request data
                    var httpWebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
                    httpWebRequest.Proxy = null;
                    httpWebRequest.Method = "POST";
                    httpWebRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";
                    // The Cookie header is added only when the flag is set and a cookie string is
                    // present; either one alone sends no cookie.
                    if (useCookie && !string.IsNullOrEmpty(cookie))
                    {
                        httpWebRequest.Headers.Add("Cookie", cookie);
                    }
                    // The form body is written into the request stream here, but that stream is
                    // flushed and closed only in the finally block.
                    requestStream = httpWebRequest.GetRequestStream();
                    byte[] postData = Encoding.UTF8.GetBytes(extraInfos);
                    requestStream.Write(postData, 0, postData.Length);
                    #endregion

                    httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    responseStream = httpWebResponse.GetResponseStream();
                    var responseReader = new StreamReader(responseStream);
                    // result receives the whole response body as text, decoded by StreamReader's
                    // default UTF-8 handling.
                    result = responseReader.ReadToEnd();
                }
                catch (WebException ex)
                {
                    // A WebException whose message contains this text leaves ret at 0, so the call
                    // reports success with result unchanged; any other WebException, like any
                    // other exception, yields 4.
                    if (ex.Message.IndexOf("远程服务器返回错误: (304) 未修改", StringComparison.Ordinal) == -1)
                    {
                        ret = 4;
                    }
                }
                catch (Exception)
                {
                    ret = 4;
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Close();
                    }
                    if (requestStream != null)
                    {
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    if (responseStream != null)
                    {
                        responseStream.Close();
                    }
                    if (httpWebResponse != null)
                    {
                        httpWebResponse.Close();
                    }
                }
            }
            return ret;
        }

        public override int Upload(DsAliyunSDK dsAliyunSdk, string sourceObject, string targetObject, ref string errMsg)
        {
            // Code 1 means a missing client, source path or target object name; the text is
            // appended so earlier messages in errMsg are kept.
            if (dsAliyunSdk == null || String.IsNullOrEmpty(sourceObject) || string.IsNullOrEmpty(targetObject))
            {
                errMsg = errMsg + "ErrorNullParameters";
                return 1;
            }
            // SuccGetInfo is false when the client could not fetch its key id and bucket at
            // construction; such a client gets code 6 without any upload attempt.
            if (!dsAliyunSdk.SuccGetInfo)
            {
                errMsg = errMsg + "AliyunSdk Wrong Info";
                return 6;
            }
            var ret = 0;
            try
            {
                // uploadFile itself chooses a single PUT or a multipart upload by file size; a
                // false result maps to 7, while thrown exceptions map to 4 with the message
                // appended.
                var uploadRes = dsAliyunSdk.uploadFile(sourceObject, targetObject, ref errMsg);
                if (!uploadRes)
                {
                    ret = 7;
                }
            }
            catch (Exception e)
            {
                errMsg = errMsg + e.Message;
                ret = 4;
            }
            return ret;
        }
        public override int Upload(string host, string baseUrl, string sourceObject, string targetObject, ref string errMsg, ref string result)
        {
            if (String.IsNullOrEmpty(host) || string.IsNullOrEmpty(baseUrl) || string.IsNullOrEmpty(sourceObject) || string.IsNullOrEmpty(targetObject))
            {
                errMsg = errMsg + "ErrorNullParameters";
                return 1;
            }
            var ret = 0;
            DsAliyunSDK tmpDsAliyunSdk = null;
            try
            {
                // Constructing the client already performs the network call for the key id and
                // bucket, so a failure there shows up as SuccGetInfo false and is mapped to 4.
                tmpDsAliyunSdk = new DsAliyunSDK(host, baseUrl);
                if (tmpDsAliyunSdk.SuccGetInfo)
                {
                    // Any nonzero code from the client overload (1, 6, 7 or 4) is folded into 4;
                    // this overload never assigns result.
                    var uploadRes = this.Upload(tmpDsAliyunSdk, sourceObject, targetObject, ref errMsg);
                    if (uploadRes != 0)
                    {
                        ret = 4;
                    }
                }
                else
                {
                    ret = 4;
                }
            }
            catch (Exception e)
            {
                errMsg = errMsg + e.Message;
                ret = 4;
            }
            return ret;
        }
    }
}
