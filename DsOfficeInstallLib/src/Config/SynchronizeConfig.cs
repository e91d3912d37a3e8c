/*
 * Caller-set sync options; ConfigFactory reads SynchronizeType to choose xml or json.
 */
namespace DsOfficeInstallLib.Config
{
    public class SynchronizeConfig
    {
        public EnumSynchronizeType SynchronizeType;
        public bool OverWrite;
        public bool UseBackup;
    }
}
