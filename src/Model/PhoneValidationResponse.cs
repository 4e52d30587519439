/*
 * Interprets a phone validation reply by looking for the substrings "landline" and "mobile" in its
 * result string. A number counts as valid when either one appears.
 */
using System;
using Newtonsoft.Json;

namespace TalviBex.Model
{
    public class PhoneValidationResponse
    {
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Contains is case-sensitive, so "Landline" or a null Result gives false.
        /// </summary>
        public bool IsLandline()
        {
            if (this.Result != null && this.Result.Contains("landline"))
            {
                return true;
            }
            return false;
        }

        public bool IsCellphone()
        {
            if (this.Result != null && this.Result.Contains("mobile"))
            {
                return true;
            }
            return false;
        }

        public bool IsValid()
        {
            return this.IsLandline() || this.IsCellphone();
        }
    }
}
