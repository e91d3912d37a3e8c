/*
 * Holds the settings read by the config builders and the Installer. URL builders join Server, the
 * base path, ProductId and SchemeId in that order, while PathConfig uses only SchemeId.
 * ConfigFactory.CreateXmlConfig needs SyncConfig non-null, and Installer.Synchronize returns false
 * without it.
 */
namespace DsOfficeInstallLib.Config
{
    public class InstallConfig
    {
        public string Server;               /* [必要参数]  部署服务器url或ip[带端口]                                                                                     */
        public string BaseJsonPath;         /* [必要参数]  数据体结构相对路径例如：server/baseJsonPath/pid/sid/json.txt                                                    */
        public string BasePngPath;          /* [必要参数]  脚本相对路径例如：server/basePngPath/pid/sid/                                                                   */
        public string ExtraCookieInfos;     /* [可选参数]  下载时，cookies.额外信息,可以下载加密的资源                                                                      */
        public string SchemeId;             /* [必要参数]  学科标识例如：business                                                                                          */
        public string ProductId;            /* [必要参数]  产品标识例如：office                                                                                            */
        public SynchronizeConfig SyncConfig;/* [可选参数]  下载同步附属配置                                                                                                */
    }
}
