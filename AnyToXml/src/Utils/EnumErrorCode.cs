/*
 * Error codes returned as int by the conversion and XML methods. 0 means success, and the members
 * after ErrorNullParameters count up from 1, so ErrorXml is 8 and ErrorXmlRootNameIsnotSame is 9.
 */
namespace AnyToXml.Utils
{
    public enum EnumErrorCode
    {
        /// <summary>成功</summary>
        ErrorSucc = 0,
        /// <summary>参数为空或格式有误</summary>
        ErrorNullParameters = 1,
        /// <summary>文件不存在</summary>
        ErrorFileNotExists,
        /// <summary>行为逻辑为空</summary>
        ErrorBehaviorNull,
        /// <summary>其他未知错误</summary>
        ErrorOther,
        /// <summary>打包文件失败</summary>
        ErrorCreateZipFail,
        /// <summary>阿里云sdk错误</summary>
        ErrorAliyunSdkWrong,
        /// <summary>上传文件失败</summary>
        ErrorUploadFileFail,
        /// <summary>xml出错</summary>
        ErrorXml,
        /// <summary>解析xml根目录不相同</summary>
        ErrorXmlRootNameIsnotSame
    }
}
