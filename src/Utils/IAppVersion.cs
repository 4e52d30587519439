/*
 * Version and build numbers that DeviceHelper formats for display.
 */
namespace TalviBex.Utils
{
    public interface IAppVersion
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
