using Newtonsoft.Json;
namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the QuestionProperty table in the database
    /// </summary>
    public class QuestionProperty {

        /// <summary>
        /// Question id this property belongs to is held in QuestionId; Id is the property's own
        /// key.
        /// </summary>
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("QuestionId")]
        public int QuestionId { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        /// <summary>
        /// PropertyType is an integer code whose meaning is set outside this class.
        /// </summary>
        [JsonProperty("PropertyType")]
        public int PropertyType { get; set; }
    }
}
