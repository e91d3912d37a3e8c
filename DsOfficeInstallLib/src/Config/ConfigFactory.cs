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
            return new JsonUrlConfig(config);
        }

        public IConfig CreatePngConfig(InstallConfig config)
        {
            return new PngUrlConfig(config);
        }

        public IConfig CreatePathConfig(InstallConfig config)
        {
            return new PathConfig(config);
        }

        public IConfig CreateTempConfig(InstallConfig config)
        {
            return new TempConfig(config);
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
