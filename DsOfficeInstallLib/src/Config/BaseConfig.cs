/*
 * Shared base holding the InstallConfig that each path or URL builder reads.
 */
namespace DsOfficeInstallLib.Config
{
    public abstract class BaseConfig
    {
        public InstallConfig Config;
        protected BaseConfig() { }
    }
}
