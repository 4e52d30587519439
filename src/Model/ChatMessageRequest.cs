using Newtonsoft.Json;

namespace TalviBex.Model
{
    /// <summary>
    /// Body for the send-text endpoint; property names are lower-case on the wire.
    /// </summary>
    public class ChatMessageRequest
    {

        /// <summary>
        /// Create a new request to send a message
        /// </summary>
        /// <param name="petitionId">Local petition ID</param>
        /// <param name="toNumber">Phone number to send the message to</param>
        /// <param name="message">Message to be sent</param>
        public ChatMessageRequest(int petitionId, string toNumber, string message)
        {
            // Message defaults to empty, but this constructor always overwrites it, even with
            // null.
            this.PetitionId = petitionId;
            this.ToNumber = toNumber;
            this.Message = message;
        }

        [JsonProperty("petitionid")]
        public int PetitionId { get; set; }

        [JsonProperty("tonumber")]
        public string ToNumber { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; } = "";
    }
}
