/*
 * Billing details carried in ExecuteSaleData.BillingAddress, each property serialized under the
 * name in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{

    public class BillingAddress
    {
        /// <summary>
        /// Parameterless constructor that Newtonsoft uses to create the object before it fills the
        /// properties.
        /// </summary>
        public BillingAddress(){}

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Address1")]
        public string Address1 { get; set; }

        [JsonProperty("Address2")]
        public string Address2 { get; set; }

        [JsonProperty("City")]
        public string City { get; set; }

        [JsonProperty("StateProvince")]
        public string StateProvince { get; set; }

        [JsonProperty("PostalCode")]
        public string PostalCode { get; set; }

        /// <summary>
        /// Serialized as ContactNumber rather than PhoneNumber, so incoming JSON must use
        /// ContactNumber for this value to bind.
        /// </summary>
        [JsonProperty("ContactNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty("EmailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("Country")]
        public string Country { get; set; }
    }

}
