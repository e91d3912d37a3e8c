/*
 * Contracts that Installer and the subjects implement: the install, query, local query and
 * synchronize jobs, and the observer pattern that reports an install's outcome.
 */
using DsOfficeInstallLib.Config;
using DsOfficeInstallLib.Entities;

namespace DsOfficeInstallLib.Interface
{
    public interface IInstaller
    {
        bool InstallSubject();
    }

    public interface IObserver
    {
        bool Update(string schemeId, bool installSucceded, string errMsg);
    }

    public interface IQueryInfo
    {
        StructureInfos Query();
    }

    public interface ISynchronizer
    {
        bool Synchronize();
    }

    public interface IQueryLocalInfo
    {
        StructureInfos QueryLocal();
    }

    public interface ISubject
    {
        void RegisterObserver(IObserver o);
        void RemoveObserver(IObserver o);
        void NotifyObserver();
    }

    public interface IInstall
    {
        bool Install(InstallConfig config);
    }
}
