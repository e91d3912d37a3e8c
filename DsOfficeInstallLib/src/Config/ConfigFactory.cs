/*
 * Hands out one IConfig builder per target (json URL, image URL, install folder, temp folder,
 * local structure file), each wrapping the same InstallConfig. Callers then call Make on the
 * builder to get the string.
 */
namespace DsOfficeInstallLib.Config
{
    public class ConfigFactory : IConfigFactory
    {
        public IConfig CreateJsonConfig(InstallConfig config)
        {
            var ret = new JsonUrlConfig(config);
            return ret;
        }

        public IConfig CreatePngConfig(InstallConfig config)
        {
            var ret = new PngUrlConfig(config);
            return ret;
        }

        public IConfig CreatePathConfig(InstallConfig config)
        {
            var ret = new PathConfig(config);
            return ret;
        }

        public IConfig CreateTempConfig(InstallConfig config)
        {
            var ret = new TempConfig(config);
            return ret;
        }

        /// <summary>
        /// Picks the local structure file from SyncConfig.SynchronizeType: Xml gives DataXmlConfig
        /// and Json gives DataJsonConfig. Any other value returns null, and a null SyncConfig
        /// throws NullReferenceException here.
        /// </summary>
        public IConfig CreateXmlConfig(InstallConfig config)
        {
            IConfig ret = null;

            switch (config.SyncConfig.SynchronizeType)
            {
                case EnumSynchronizeType.SynchronizeTypeXml:
                    ret = new DataXmlConfig(config);
                    break;
                case EnumSynchronizeType.SynchronizeTypeJson:
                    ret = new DataJsonConfig(config);
                    break;
            }

            return ret;
        }
    }
}
