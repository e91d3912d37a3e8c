/*
 * Builds the local path of the xml structure file under the roaming application-data folder. It
 * ignores the InstallConfig it was given.
 */
using System;

namespace DsOfficeInstallLib.Config
{
    internal class DataXmlConfig : BaseConfig, IConfig
    {
        public DataXmlConfig(InstallConfig config)
        {
            Config = config;
        }
        public string Make()
        {
            var ret = string.Empty;

            try
            {
                ret = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The separator is added only when the folder lacks one. A thrown exception is
                // swallowed, and the path built up to that point is returned.
                ret += ret.EndsWith("\\") ? "" : "\\";
                ret += "DsCloudProduct1.0\\";
                ret += "DsStructureForOffice.xml";
            }
            catch (Exception)
            {
            }

            return ret;
        }
    }
}
