/*
 * Payload for a knock event. The Subject constructor records the subject's Hid and status along
 * with the device's location, time and identity, and gives the other device fields fixed values.
 * Knocks gathers these into a list serialized under knocks. Unlike EventInfo, the properties are
 * public and the battery level is fixed rather than read from the device.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using TalviBex.Utils;

namespace TalviBex.Model
{
    public class KnockEventRequest
    {
        /// <summary>
        /// Leaves every field at its default, either for Newtonsoft deserialization or for filling
        /// in by hand.
        /// </summary>
        public KnockEventRequest()
        {
        }

        public KnockEventRequest(Subject subject)
        {
            Hid = subject.Hid;
            // Subject.Status holds the numeric status as a string. int.Parse throws
            // FormatException on non-numeric text and ArgumentNullException on null, so a subject
            // with no status can't become a request.
            KnockStatus = int.Parse(subject.Status);
            Latitude = DeviceHelper.GetLatitude();
            Longitude = DeviceHelper.GetLongitude();
            // Uncertainty here is 100, twice the 50 that EventInfo and GpsLocation use.
            Type = "GPS";
            Uncertainty = 100;
            // The offset is the device zone's at that instant; the format gives two decimals of
            // seconds, for example 2024-...T14:03:07.42-05:00.
            Time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffzzz", CultureInfo.GetCultureInfo("en-US"));
            Batterylevel = 99;
            Signalstrength = -120;
            Runningappscount = 30;
            Brightness = 200f;
            Bluetooth = true;
            Bondeddevices = 2;
            Wifi = false;
            Imei = DeviceHelper.GetDeviceIndentifier();
            Phonemodel = DeviceHelper.GetDeviceModel();
            Networktype = "EDGE";
        }

        [JsonProperty("Hid")]
        public int Hid { get; set; }
        [JsonProperty("KnockStatus")]
        public int KnockStatus { get; set; }
        [JsonProperty("Latitude")]
        public double Latitude { get; set; }
        [JsonProperty("Longitude")]
        public double Longitude { get; set; }
        [JsonProperty("Type")]
        public string Type { get; set; }
        [JsonProperty("Uncertainty")]
        public int Uncertainty { get; set; }
        [JsonProperty("Time")]
        public string Time { get; set; }
        [JsonProperty("Batterylevel")]
        public int Batterylevel { get; set; }
        [JsonProperty("Signalstrength")]
        public int Signalstrength { get; set; }
        [JsonProperty("Runningappscount")]
        public int Runningappscount { get; set; }
        [JsonProperty("Brightness")]
        public float Brightness { get; set; }
        [JsonProperty("Bluetooth")]
        public bool Bluetooth { get; set; }
        [JsonProperty("Bondeddevices")]
        public int Bondeddevices { get; set; }
        [JsonProperty("Wifi")]
        public bool Wifi { get; set; }
        [JsonProperty("Imei")]
        public string Imei { get; set; }
        [JsonProperty("Phonemodel")]
        public string Phonemodel { get; set; }
        [JsonProperty("Networktype")]
        public string Networktype { get; set; }
    }
}
