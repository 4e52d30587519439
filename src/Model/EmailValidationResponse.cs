using Newtonsoft.Json;

namespace TalviBex.Model
{
    /// <summary>
    /// Server reply to the email verification endpoint.
    /// </summary>
    public class EmailValidationResponse
    {
        /// <summary>
        /// Returns a boolean value if email address status entered is valid or not
        /// </summary>
        /// <returns>True or False</returns>
        public bool IsEmailValid()
        {
            // The comparison is case-sensitive; any other status, or none, is treated as invalid.
            if (Status is not null && Status.Equals("Success"))
            {
                return true;
            }
            return false;
        }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }


    }
}
