using Newtonsoft.Json;

namespace TalviBex.Model
{
    /// <summary>
    /// Account holder and bank account sent with an execute-sale request.
    /// </summary>
    public class AccountInfo
    {
        [JsonProperty("AccountNumber")]
        public string AccountNumber { get; set; }

        [JsonProperty("RoutingNumber")]
        public string RoutingNumber { get; set; }

        [JsonProperty("FirstName")]
        public string FirstName { get; set; }

        [JsonProperty("LastName")]
        public string LastName { get; set; }
    }
}
