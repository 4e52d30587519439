/*
 * Builds a snapshot of device location and status for serialization with Newtonsoft.
 * GetCurrentEventInfo creates a new object from DeviceHelper calls and the battery API and fills
 * the remaining fields with fixed numbers, leaving the object it is called on unchanged.
 */
using TalviBex.Utils;
using System;
using Newtonsoft.Json;

namespace TalviBex.Model
{
    class EventInfo
    {
        /// <summary>
        /// These properties are private, but Newtonsoft still serializes and populates members
        /// marked with JsonProperty, so they appear in JSON under these names.
        /// </summary>
        [JsonProperty("Latitude")]
        private double Latitude { get; set; }
        [JsonProperty("Longitude")]
        private double Longitude { get; set; }
        [JsonProperty("Type")]
        private string Type { get; set; }
        [JsonProperty("Uncertainty")]
        private int Uncertainty { get; set; }
        [JsonProperty("Time")]
        private string Time { get; set; }
        [JsonProperty("Batterylevel")]
        private int Batterylevel { get; set; }
        [JsonProperty("Signalstrength")]
        private int Signalstrength { get; set; }
        [JsonProperty("Runningappscount")]
        private int Runningappscount { get; set; }
        [JsonProperty("Brightness")]
        private float Brightness { get; set; }
        [JsonProperty("Bluetooth")]
        private bool Bluetooth { get; set; }
        [JsonProperty("Bondeddevices")]
        private int Bondeddevices { get; set; }
        [JsonProperty("Wifi")]
        private bool Wifi { get; set; }
        [JsonProperty("Imei")]
        private string Imei { get; set; }
        [JsonProperty("Phonemodel")]
        private string Phonemodel { get; set; }
        [JsonProperty("Networktype")]
        private string Networktype { get; set; }

		/// <summary>
		/// An existing instance is needed only to make the call; the method returns a new object
		/// and reads none of its own state.
		/// </summary>
		public EventInfo GetCurrentEventInfo()
		{
			return new EventInfo()
            {
                Latitude = DeviceHelper.GetLatitude(),
                Longitude = DeviceHelper.GetLongitude(),
                Type = "GPS",
                Uncertainty = 50,
                Time = DeviceHelper.GetDeviceTime(),
                Batterylevel = (int)(Microsoft.Maui.Devices.Battery.ChargeLevel * 100),
                Signalstrength = -120,
                Runningappscount = 30,
                Brightness = 200 ,
                Bluetooth = true,
                Bondeddevices = 2,
                Wifi = false,
                Imei = DeviceHelper.GetDeviceIndentifier(),
                Phonemodel = DeviceHelper.GetDeviceModel(),
                Networktype = "LTE"
            };
		}

	}
}
