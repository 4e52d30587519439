/*
 * Holds one answer to send to the remote database, keyed by question id. Only Question and Answer
 * are renamed to lowercase JSON keys, StringAnswer keeps its property name, and the two flags stay
 * local.
 */
using Newtonsoft.Json;
using System.Diagnostics;

namespace TalviBex.Model {
    /// <summary>
    /// Represents the answer format a question needs to be able to be sent to the remote database
    /// </summary>
    [DebuggerDisplay("{Question}: {Answer}")]
    public class QuestionAnswer {

        public QuestionAnswer(){
        }

        public QuestionAnswer(int question) {
            Question = question;
        }

        public QuestionAnswer(int question, string answer) {
            Question = question;
            Answer = answer;
        }

        /// <summary>
        /// Fills all three value fields; IsOtherAnswer and HasValue keep their false default in
        /// every constructor.
        /// </summary>
        public QuestionAnswer(int question, string answer, string stringAnswer) {
            Question = question;
            Answer = answer;
            StringAnswer = stringAnswer;
        }

        [JsonProperty("question")]
        public int Question { get; set; }
        [JsonProperty("answer")]
        public string Answer { get; set; }
        public string StringAnswer { get; set; }
        /// <summary>
        /// Marked to be skipped by JSON, so this flag and HasValue are never sent and serve only
        /// local logic.
        /// </summary>
        [JsonIgnore]
        public bool IsOtherAnswer { get; set; }
        [JsonIgnore]
        public bool HasValue { get; set; }
    }
}
