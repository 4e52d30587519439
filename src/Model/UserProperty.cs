using Newtonsoft.Json;

namespace TalviBex.Model {
    /// <summary>
    /// Data model for the UserPropert table in the database
    /// </summary>
    public class UserProperty {

        [JsonProperty("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Keyed by QuestionId, with the same shape as QuestionProperty.
        /// </summary>
        [JsonProperty("QuestionId")]
        public int QuestionId { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("PropertyType")]
        public int PropertyType { get; set; }
    }
}
