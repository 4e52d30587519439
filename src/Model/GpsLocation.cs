using TalviBex.Utils;
using System.Threading.Tasks;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace TalviBex.Model
{
    /// <summary>
    /// A point with time, in the shape sent to the tracking endpoint.
    /// </summary>
    public class GpsLocation
    {
        /// <summary>
        /// Create a new instance of GpsLocation
        /// </summary>
        /// <param name="latitude">Latitude of a location</param>
        /// <param name="longitude">Longitude of a location</param>
        public GpsLocation(double latitude, double longitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
        }

        public GpsLocation() { }

        /// <summary>
        /// Get the current latitude and longitude and the time from the device's operating system
        /// </summary>
        /// <returns>Returns a GPS instance with the current gps location</returns>
        public GpsLocation GetCurrentGpsLocation()
        {
            // Blocks the calling thread until a fix arrives; on the UI thread this freezes the
            // screen for that time.
            var location = Task.Run(() => DeviceHelper.GetLocation()).Result;
            if (location != null)
            {
                return new GpsLocation(location.Latitude, location.Longitude)
                {
                    Time = DeviceHelper.GetDeviceTime(),
                    Type = "GPS",
                    Uncertainty = 50
                };
            }
            // Null when no location is available, so callers must check before sending.
            return null;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Type { get; set; }

        public int Uncertainty { get; set; }

        public string Time { get; set; }

    }
}
