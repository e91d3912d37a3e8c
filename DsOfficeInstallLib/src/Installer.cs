/*
 * Public entry point that runs each operation on a new Subject, built with Config and its
 * SchemeId. It also acts as the observer that prints install results through DisplayUtil. Every
 * operation returns false or null while Config is null, so the parameterless constructor needs
 * Config assigned before use.
 */
using System;
using System.Collections;
using DsOfficeInstallLib.Display;
using DsOfficeInstallLib.Entities;
using DsOfficeInstallLib.Config;
using DsOfficeInstallLib.Utils;

namespace DsOfficeInstallLib
{
    public class Installer : Interface.IInstaller, Interface.IObserver, Interface.IQueryInfo, Interface.ISynchronizer, Interface.IQueryLocalInfo
    {
        private ArrayList Subjects;
        public InstallConfig Config;
        public IDisplay DisplayUtil;

        public Installer()
        {
            Subjects = new ArrayList();
            DisplayUtil = new DsDisplayFactory().CreateDisplay();
        }

        public Installer(InstallConfig config)
        {
            Subjects = new ArrayList();
            Config = config;
            DisplayUtil = new DsDisplayFactory().CreateDisplay();
        }

        /// <summary>
        /// A null display is accepted; Update then returns false and results are not shown.
        /// </summary>
        public Installer(InstallConfig config, IDisplay display)
        {
            Subjects = new ArrayList();
            Config = config;
            DisplayUtil = display;
        }

        /// <summary>
        /// Observer callback. Returns true only when a display exists and shows the result without
        /// throwing; exceptions from the display are swallowed.
        /// </summary>
        public bool Update(string schemeId, bool installSucceded, string errMsg)
        {
            var ret = false;
            try
            {
                if (DisplayUtil != null)
                {
                    DisplayUtil.Display(schemeId, installSucceded, errMsg);
                    ret = true;
                }
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// Registers this installer on the subject before Install so the outcome can reach
        /// DisplayUtil. Returns Install's result.
        /// </summary>
        public bool InstallSubject()
        {
            if (Config == null)
                return false;

            Subject sj = new Subject();
            sj.SchemeId = Config.SchemeId;
            sj.RegisterObserver(this);
            return sj.Install(Config);
        }

        /// <summary>
        /// Query and QueryLocal register no observer, so this installer is not notified for them.
        /// </summary>
        public StructureInfos Query()
        {
            if (Config == null)
                return null;

            Subject sj = new Subject();
            sj.SchemeId = Config.SchemeId;
            return sj.QueryInfo(Config);
        }

        public StructureInfos QueryLocal()
        {
            if (Config == null)
                return null;

            Subject sj = new Subject();
            sj.SchemeId = Config.SchemeId;
            return sj.QueryLocalInfo(Config);
        }

        /// <summary>
        /// Also returns false without SyncConfig, before any Subject is created.
        /// </summary>
        public bool Synchronize()
        {
            if (Config == null)
                return false;
            if (Config.SyncConfig == null)
                return false;

            Subject sj = new Subject();
            sj.SchemeId = Config.SchemeId;
            return sj.Synchronize(Config);
        }
    }
}
