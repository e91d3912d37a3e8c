/*
 * Example caller of DsOfficeInstallLib. Args: <install|query|querylocal|sync> <server>
 * <scheme id> [xml|json]. The server serves json/office/<scheme>/json.txt and
 * png/office/<scheme>/<STRUCTURE_ID_CHAR>.png.
 */
using System;
using DsOfficeInstallLib;
using DsOfficeInstallLib.Config;
using DsOfficeInstallLib.Entities;

namespace InstallExample
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            // The server comes from the second argument and the scheme from the third; a fourth
            // argument of exactly json picks json sync, anything else or none picks xml. OverWrite
            // and UseBackup let sync replace an existing local file after copying it to .bak.
            var installer = new Installer(new InstallConfig
            {
                Server = args[1],
                BaseJsonPath = "json",
                BasePngPath = "png",
                ProductId = "office",
                SchemeId = args[2],
                SyncConfig = new SynchronizeConfig
                {
                    SynchronizeType = args.Length > 3 && args[3] == "json"
                        ? EnumSynchronizeType.SynchronizeTypeJson : EnumSynchronizeType.SynchronizeTypeXml,
                    OverWrite = true,
                    UseBackup = true
                }
            });
            switch (args[0])
            {
                case "install":
                    // Each branch exits 0 on success and 1 on failure or when no structures come
                    // back.
                    return installer.InstallSubject() ? 0 : 1;
                case "sync":
                    var synchronized = installer.Synchronize();
                    Console.WriteLine("synchronize: {0}", synchronized);
                    return synchronized ? 0 : 1;
                default:
                    // Any first argument other than install, sync or query runs QueryLocal, not
                    // only querylocal.
                    var infos = args[0] == "query" ? installer.Query() : installer.QueryLocal();
                    Console.WriteLine(infos == null ? "no structures" : infos.ToString());
                    return infos == null ? 1 : 0;
            }
        }
    }
}
