/*
 * Models an OAuth token request whose JSON keys match the C# property names. The parameterless
 * constructor leaves all five properties null, which suits deserialization. The two-argument
 * constructor builds a password-grant request.
 */
using Newtonsoft.Json;
namespace TalviBex.Model
{
    public class OAuthRequest
    {
        public OAuthRequest()
        {
        }

        /// <summary>
        /// Only the user name and password come from the caller; the grant type, client id and
        /// client secret are fixed values set here.
        /// </summary>
        public OAuthRequest(string userName, string password)
        {
            Grant_type = "password";
            Username = userName;
            Password = password;
            Client_id = "MobileApp";
            Client_secret = "<CLIENT_SECRET>";
        }

        [JsonProperty("Grant_type")]
        public string Grant_type { get; set; }

        [JsonProperty("Username")]
        public string Username { get; set; }

        [JsonProperty("Password")]
        public string Password { get; set; }

        [JsonProperty("Client_id")]
        public string Client_id { get; set; }

        [JsonProperty("Client_secret")]
        public string Client_secret { get; set; }
    }
}
