/*
 * Supplies the console display that Installer uses when none is passed.
 */
namespace DsOfficeInstallLib.Display
{
    internal class DsDsiplayFactory : IDisplayFactory
    {
        public IDisplay CreateDisplay()
        {
            return new DsDisplay();
        }
    }
}
