/*
 * Holds one location's name and integer counters, mapped by Newtonsoft attributes to JSON keys of
 * the same names, plus a selection flag.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace TalviBex.Model
{
    public class Location : INotifyPropertyChanged
    {
        private string otherString;
        public Location()
        {
        }
        /// <summary>
        /// The attribute pins the JSON key, so renaming this property leaves the serialized form
        /// unchanged.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Subjects")]
        public int Subjects { get; set; }
        [JsonProperty("Canvassed")]
        public int Canvassed { get; set; }
        [JsonProperty("Success")]
        public int Success { get; set; }
        [JsonProperty("Attempted")]
        public int Attempted { get; set; }
        [JsonProperty("Finished")]
        public int Finished { get; set; }
        [JsonProperty("Unattempted")]
        public int Unattempted { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, but Newtonsoft serializes public properties by default,
        /// so this flag is still written and read.
        /// </summary>
        public bool IsSelected { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

}
