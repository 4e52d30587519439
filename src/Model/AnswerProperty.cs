using Newtonsoft.Json;
namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the AnswerProperty table in the database
    /// </summary>
    public class AnswerProperty {

        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("AnswerId")]
        public int AnswerId { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("PropertyType")]
        public int PropertyType { get; set; }
    }
}
