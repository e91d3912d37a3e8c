/*
 * Supplies the console display that Installer uses when none is passed.
 */
namespace DsOfficeInstallLib.Display
{
    internal class DsDisplayFactory : IDisplayFactory
    {
        public IDisplay CreateDisplay()
        {
            return new DsDisplay();
        }
    }
}
