/*
 * Builds the local path of the json structure file under the roaming application-data folder. The
 * stored InstallConfig is not read.
 */
using System;

namespace DsOfficeInstallLib.Config
{
    internal class DataJsonConfig : BaseConfig, IConfig
    {
        public DataJsonConfig(InstallConfig config)
        {
            Config = config;
        }

        public string Make()
        {
            var ret = string.Empty;

            try
            {
                ret = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // A backslash is added only when missing. On any exception Make returns whatever
                // was built so far, which may be empty.
                ret += ret.EndsWith("\\") ? "" : "\\";
                ret += "DsCloudProduct1.0\\";
                ret += "DsStructureForOffice.json";
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}
