/*
 * Maps one named property row tied to a PetitionId. Newtonsoft binds each field by the exact JSON
 * name shown in its attribute.
 */
using Newtonsoft.Json;

namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the ScriptProperty table in the database
    /// </summary>
    public class ScriptProperty {

        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("PetitionId")]
        public int PetitionId { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("PropertyType")]
        public int PropertyType { get; set; }

        /// <summary>
        /// Data and ContentType are plain strings; nothing here parses or checks either one.
        /// </summary>
        [JsonProperty("Data")]
        public string Data { get; set; }
        [JsonProperty("ContentType")]
        public string ContentType { get; set; }
    }
}
