/*
 * Shows one install result; the factory supplies the default display.
 */
namespace DsOfficeInstallLib.Display
{
    public interface IDisplay
    {
        void Display(string schemeId, bool installSucceded, string errMsg);
    }

    public interface IDisplayFactory
    {
        IDisplay CreateDisplay();
    }
}
