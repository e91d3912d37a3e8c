/*
 * Builds the base URL of a subject's image folder from Server, BasePngPath, ProductId and
 * SchemeId. The result names a folder, not a file.
 */
using System;

namespace DsOfficeInstallLib.Config
{
    public class PngUrlConfig : BaseConfig, IConfig
    {
        public PngUrlConfig(InstallConfig config)
        {
            Config = config;
        }

        /*
        * 拼接获取图片地址地址
        *
        * @/cloud/detail/busine -> http://127.0.0.1:8081/cloud/detail/busine/
        */

        public string Make()
        {
            var ret = string.Empty;

            try
            {
                if (Config != null && !string.IsNullOrEmpty(Config.Server))
                {
                    ret = Config.Server.StartsWith("http") ? Config.Server : "http://" + Config.Server;
                    ret += ret.EndsWith("/") ? "" : "/";
                    ret += string.IsNullOrEmpty(Config.BasePngPath) ? "" : Config.BasePngPath;
                    ret += ret.EndsWith("/") ? "" : "/";
                    ret += string.IsNullOrEmpty(Config.ProductId) ? "" : Config.ProductId + "/";
                    ret += string.IsNullOrEmpty(Config.SchemeId) ? "" : Config.SchemeId + "/";
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}
