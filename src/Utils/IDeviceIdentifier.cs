/*
 * Device identifier supplied per platform, read through DeviceHelper.
 */
namespace TalviBex.Utils
{
    public interface IDeviceIdentifier
    {
        string GetDeviceIdentifier();
    }
}
