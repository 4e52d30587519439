using Newtonsoft.Json;

namespace TalviBex.Model
{
    /// <summary>
    /// Data Model for the Restriction JSON.  This is a subproperty of the Question JSON
    /// </summary>
    public class Restriction
    {
        /// <summary>
        /// Values expected in type; And and Or are the values expected in joiningOperator, matched
        /// against the JSON key "operator".
        /// </summary>
        public const string Question = "Question";
        public const string Subject = "Subject";
        public const string Product = "Product";
        public const string SubjectOther = "SubjectOther";
        public const string And = "AND";
        public const string Or = "OR";

        [JsonProperty("type")]
        public string type { get; set; }

        [JsonProperty("criteria")]
        public string criteria { get; set; }

        /// <summary>
        /// Named joiningOperator because operator is a reserved word in C#, while the JSON key
        /// stays "operator".
        /// </summary>
        [JsonProperty("operator")]
        public string joiningOperator { get; set; }

    }
}
