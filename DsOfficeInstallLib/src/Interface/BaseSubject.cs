/*
 * Base for installable subjects that holds observers and the last install outcome. Subclasses set
 * SchemeId, _InstallSucceded and _ErrMsg before NotifyObserver passes them to each registered
 * observer.
 */
using System.Collections;
using DsOfficeInstallLib.Config;

namespace DsOfficeInstallLib.Interface
{
    public abstract class BaseSubject : ISubject, IInstall
    {
        /// <summary>
        /// Must be assigned before registering, removing or notifying, since those methods use it
        /// directly.
        /// </summary>
        public ArrayList observers;
        public string SchemeId;
        public bool _InstallSucceded;
        public string _ErrMsg;

        public void RegisterObserver(IObserver o)
        {
            observers.Add(o);
        }

        public void RemoveObserver(IObserver o)
        {
            int i = observers.IndexOf(o);
            if (i >= 0)
                observers.Remove(o);
        }

        public void NotifyObserver()
        {
            foreach (IObserver o in observers)
                o.Update(SchemeId, _InstallSucceded, _ErrMsg);
        }

        public abstract bool Install(InstallConfig config);
    }
}
