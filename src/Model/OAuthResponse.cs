/*
 * Receives a token endpoint's JSON reply. Each attribute maps a snake_case or dot-prefixed key
 * onto a camel-cased property, so renaming a property leaves the wire format unchanged, but
 * editing a key string breaks the mapping.
 */
using Newtonsoft.Json;
namespace TalviBex.Model
{
    public class OAuthResponse
    {
        [JsonProperty("access_token")]
        public string accessToken { get; set; }
        [JsonProperty("token_type")]
        public string tokenType { get; set; }
        [JsonProperty("expires_in")]
        public int expiresIn { get; set; }
        [JsonProperty("refresh_token")]
        public string refreshToken { get; set; }
        [JsonProperty("client_id")]
        public string clientId { get; set; }
        [JsonProperty("userName")]
        public string userName { get; set; }
        [JsonProperty(".persistent")]
        public string persistent { get; set; }
        /// <summary>
        /// The .issued and .expires values stay raw strings, and nothing here parses them.
        /// </summary>
        [JsonProperty(".issued")]
        public string issued { get; set; }
        /// <summary>
        /// The ".expires" key fills the property named expired.
        /// </summary>
        [JsonProperty(".expires")]
        public string expired { get; set; }
    }
}
