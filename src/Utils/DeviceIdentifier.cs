/*
 * Returns the first 15 characters of the device's Android ID, or a fixed 15-character value when
 * reading or cutting the ID throws.
 */
using Android.Telephony;
using Android.Content;
using Android.App;
using Android.Provider;

namespace TalviBex.Utils
{
    public class DeviceIdentifier : IDeviceIdentifier
    {
        public string GetDeviceIdentifier()
        {
            try
            {
                return Settings.Secure.GetString(global::Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId)
                    .Substring(0, 15); //IMEI must be 15 digits so we substring for added measure
            }
            catch (Exception e)
            {
                // A null ID, or one shorter than 15 characters, makes the call above throw and
                // also ends up here.
                Utils.Logger.CaptureMessage($"IMEI error. Returning default IMEI", Microsoft.Extensions.Logging.LogLevel.Error);
                return "000000000000013";
            }
        }
    }
}
