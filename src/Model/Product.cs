/*
 * A catalogue entry among a petition's products, with a display string for its price and the
 * Recurring label that Petition uses to group products.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{
    public class Product
    {
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("SKU")]
        public string SKU { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Description")]
        public string Description { get; set; }

        [JsonProperty("Cost")]
        public float? Cost { get; set; }
        /// <summary>
        /// Built with float ToString in the current culture. Cost 12.5 gives "$ 12.5" and Cost 10
        /// gives "$ 10", while only a null Cost yields the fixed "$ 0.0".
        /// </summary>
        public string CostString
        {
            get
            {
                if (this.Cost != null)
                {
                    return "$ " + this.Cost.ToString();
                }
                else
                {
                    return "$ 0.0";
                }
            }
        }

        [JsonProperty("Recurring")]
        public string Recurring { get; set; }
    }
}
