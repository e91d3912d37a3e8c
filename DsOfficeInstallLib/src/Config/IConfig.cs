/*
 * Builder contract shared by the url and path configs, the factory that hands them out and the
 * local file format that Synchronize writes.
 */
namespace DsOfficeInstallLib.Config
{
    public interface IConfig
    {
        string Make();
    }

    public interface IConfigFactory
    {
        IConfig CreateJsonConfig(InstallConfig config);
        IConfig CreatePngConfig(InstallConfig config);
        IConfig CreatePathConfig(InstallConfig config);
        IConfig CreateTempConfig(InstallConfig config);
        IConfig CreateXmlConfig(InstallConfig config);
    }

    public enum EnumSynchronizeType
    {
        SynchronizeTypeXml,
        SynchronizeTypeJson
    }
}
