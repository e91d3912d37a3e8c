using System;

namespace DsOfficeInstallLib.Config
{
    public class JsonUrlConfig : BaseConfig, IConfig
    {
        public JsonUrlConfig(InstallConfig config)
        {
            Config = config;
        }

        /**
     * 拼接Json地址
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
                    ret += string.IsNullOrEmpty(Config.BaseJsonPath) ? "" : Config.BaseJsonPath;
                    ret += ret.EndsWith("/") ? "" : "/";
                    ret += string.IsNullOrEmpty(Config.ProductId) ? "" : Config.ProductId + "/";
                    ret += string.IsNullOrEmpty(Config.SchemeId) ? "" : Config.SchemeId + "/";
                    ret += "json.txt";
                }
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}
