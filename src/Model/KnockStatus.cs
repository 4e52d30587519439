/*
 * Knock outcome from the server; DistinctAddress uses LocalId and Color to choose pin and bar
 * colors.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{
    public class KnockStatus
    {
        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("LocalId")]
        public int LocalId { get; set; }

        [JsonProperty("CategoryType")]
        public int CategoryType { get; set; }

        [JsonProperty("CategoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("DisplayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Hex color string; DistinctAddress shows it when it is non-empty and otherwise falls back
        /// on LocalId.
        /// </summary>
        [JsonProperty("Color")]
        public string Color { get; set; }
    }
}
