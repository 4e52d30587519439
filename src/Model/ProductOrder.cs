/*
 * One ordered line holding a SKU, a quantity and a cost kept as a string, all set through the
 * constructor.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{
    public class ProductOrder
    {
        [JsonProperty("SKU")]
        public string SKU { get; set; }

        /// <summary>
        /// Has no JsonProperty, but Newtonsoft serializes it anyway under the name Quantity.
        /// </summary>
        public int Quantity { get; set; }

        [JsonProperty("Cost")]
        public string Cost { get; set; }

        public ProductOrder(string sku, int quantity, string cost)
        {
            this.SKU = sku;
            this.Quantity = quantity;
            this.Cost = cost;
        }
    }
}
