/*
 * Static helpers through which the app reads device facts: idiom, network state, position and the
 * address at it, local time, identifier, model and app version; it also creates fresh order ids.
 * Position comes from GetLocation, which the latitude, longitude and placemark helpers each call
 * anew. Failures there become null or 0 rather than exceptions. The identifier and version come
 * from IDeviceIdentifier and IAppVersion implementations looked up through ServiceProvider.
 */
using Microsoft.Extensions.DependencyInjection;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace TalviBex.Utils
{
    /// <summary>
    /// What the app asks of the phone: network, position, time and identity.
    /// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// Only the phone idiom counts, so tablets get the larger desktop sizing, such as
        /// TextEntry's 20 instead of 16.
        /// </summary>
        public static bool IsMobile => DeviceInfo.Current.Idiom == DeviceIdiom.Phone;

        public static bool IsConnected()
        {
            // Constrained or local-only networks report false; only full internet access counts.
            return Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// Null when the phone gives no position.
        /// </summary>
        public static async Task<Location> GetLocation()
        {
            try
            {
                // Asks for a medium-accuracy fix within 10 seconds and falls back to the last
                // known position when none arrives.
                return await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)))
                    ?? await Geolocation.Default.GetLastKnownLocationAsync();
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Unable to get the device location");
                return null;
            }
        }

        public static double GetLatitude()
        {
            // Blocks the caller until a fix arrives and gives 0 when there is none; each call
            // fetches separately, so latitude and longitude may come from different fixes.
            return Task.Run(() => GetLocation()).Result?.Latitude ?? 0;
        }

        public static double GetLongitude()
        {
            return Task.Run(() => GetLocation()).Result?.Longitude ?? 0;
        }

        /// <summary>
        /// The address at the phone's position, or null.
        /// </summary>
        public static async Task<Placemark?> GetUserLocation()
        {
            var location = await GetLocation();
            if (location == null)
            {
                return null;
            }
            var placemarks = await Geocoding.Default.GetPlacemarksAsync(location);
            return placemarks?.FirstOrDefault();
        }

        public static string GetDeviceTime()
        {
            // Local time as month-day-year with a 24-hour clock.
            return DateTime.Now.ToString("MM-dd-yyyy, HH:mm:ss");
        }

        public static string GetDeviceIndentifier()
        {
            return ServiceProvider.GetService<IDeviceIdentifier>().GetDeviceIdentifier();
        }

        public static string GetDeviceModel()
        {
            return DeviceInfo.Current.Model;
        }

        public static string GetAppVersionInfo()
        {
            var appVersion = ServiceProvider.GetService<IAppVersion>();
            // Gives text such as "Version 1.2 (34)".
            return $"Version {appVersion.GetVersionNumber()} ({appVersion.GetBuildNumber()})";
        }

        public static string CreateOrderId()
        {
            // A new GUID as 32 hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }
    }
}
