/*
 * An entry of a petition's ProductProperties list: an Id, a QuestionId, a Name and Value pair, and
 * an integer PropertyType, each mapped from the JSON key of the same name.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{
    public class ProductProperty
    {
        [JsonProperty("Id")]
        public int Id { get; set; }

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
