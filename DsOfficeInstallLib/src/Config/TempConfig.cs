/*
 * Returns the system temp folder with a trailing backslash; the stored InstallConfig is not read.
 */
using System;
using System.IO;

namespace DsOfficeInstallLib.Config
{
    public class TempConfig : BaseConfig, IConfig
    {
        public TempConfig(InstallConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Any exception from GetTempPath is swallowed, and an empty string is returned.
        /// </summary>
        public string Make()
        {
            var tempPath = string.Empty;

            try
            {
                tempPath = Path.GetTempPath();

                if (!tempPath.EndsWith("\\"))
                {
                    tempPath += "\\";
                }
            }
            catch
            {
            }

            return tempPath;
        }
    }
}
