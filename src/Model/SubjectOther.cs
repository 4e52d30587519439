/*
 * Holds extra subject details bound from JSON as plain strings. No value is parsed or checked, so
 * dates and ages stay in whatever text form the source sends.
 */
using Newtonsoft.Json;
namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the Subject Other JSON Object
    /// </summary>
    public class SubjectOther {

        [JsonProperty("ParticipationType")]
        public string ParticipationType { get; set; }

        [JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// The JSON key is spelled "DateofBirth" with a lowercase "of"; changing the attribute text
        /// would stop this field from binding.
        /// </summary>
        [JsonProperty("DateofBirth")]
        public string DateofBirth { get; set; }

        [JsonProperty("Gender")]
        public string Gender { get; set; }

        [JsonProperty("AgeonRaceDay")]
        public string AgeonRaceDay { get; set; }


        [JsonProperty("Ethnicity")]
        public string Ethnicity { get; set; }

        [JsonProperty("TShirtSize")]
        public string TShirtSize { get; set; }

        [JsonProperty("Relationship")]
        public string Relationship { get; set; }

        [JsonProperty("Bib")]
        public string Bib { get; set; }

        [JsonProperty("GRUStatus")]
        public string GRUStatus { get; set; }
    }
}
