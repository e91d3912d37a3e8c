/*
 * Defines the upload contract as three abstract overloads. One posts form data to a URL. The other
 * two upload to object storage, one from a ready DsAliyunSDK client and one from a host and base
 * URL.
 */
using DsUploadUtil.Utils;

namespace DsUploadUtil.Behaviors
{
    public abstract class UploadBehavior
    {
        public abstract int Upload(string url, string filePath,
                        ref string errorMessage, ref string result,
                        string extraInfos = "", bool useCookie = false, string cookie = "");

        public abstract int Upload(DsAliyunSDK dsAliyunSdk, string sourceObject, string targetObject, ref string errMsg);
        public abstract int Upload(string host, string baseUrl, string sourceObject, string targetObject, ref string errMsg, ref string result);
    }
}
