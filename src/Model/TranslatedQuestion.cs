using Newtonsoft.Json;

namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the TranslatedQuestion JSON object.  This is a subProperty to the TranslationProperty JSon object
    /// </summary>
    public class TranslatedQuestion {

        /// <summary>
        /// Title, Description and Value are the translated counterparts of one question's text.
        /// </summary>
        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }
}
