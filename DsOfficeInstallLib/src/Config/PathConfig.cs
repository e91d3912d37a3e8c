/*
 * Builds the local install folder for one subject under the roaming application-data folder,
 * ending in a backslash.
 */
using System;

namespace DsOfficeInstallLib.Config
{
    public class PathConfig : BaseConfig, IConfig
    {
        public PathConfig(InstallConfig config)
        {
            Config = config;
        }

        /*
         * 拼接最终目录
         *
         * @return AppData\DsCloudProduct1.0\Office\SchemeId1\
         */

        public string Make()
        {
            var ret = string.Empty;

            try
            {
                ret =Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                ret += ret.EndsWith("\\") ? "" : "\\";
                ret += "DsCloudProduct1.0\\Office\\";
                // SchemeId "business" yields the folder "business1", and an empty SchemeId stops
                // at the Office folder. A null Config throws here, and that partial path is
                // returned.
                ret += string.IsNullOrEmpty(Config.SchemeId) ? "" : Config.SchemeId + "1\\";
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}
