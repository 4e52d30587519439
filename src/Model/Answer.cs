using Newtonsoft.Json;

namespace TalviBex.Model
{
    /// <summary>
    /// One answer choice of a question in the script.
    /// </summary>
    public class Answer
    {
        [JsonProperty("Id")]
        public int Id { get; set; }

        /// <summary>
        /// Id of the question this answer belongs to.
        /// </summary>
        [JsonProperty("Question")]
        public int Question { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }

        /// <summary>
        /// Id of the question to go to when this answer is chosen; 0 means none.
        /// </summary>
        [JsonProperty("Branch")]
        public int Branch { get; set; }

        public Answer()
        {
        }

        public Answer(int id, int question, string value, int branch)
        {
            Id = id;
            Question = question;
            Value = value;
            Branch = branch;
        }
    }
}
