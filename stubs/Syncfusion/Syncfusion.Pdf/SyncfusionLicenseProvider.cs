// Stand-in for Syncfusion.Licensing's SyncfusionLicenseProvider. The stand-in controls are not Syncfusion's and need
// no licence, so the key is taken and nothing is checked.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    public static void RegisterLicense(string licenseKey)
    {
    }
}
