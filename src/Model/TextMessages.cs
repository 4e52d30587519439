using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalviBex.Model
{
    /// <summary>
    /// Data Model representing a collection of sms text message
    /// </summary>
    public class TextMessages
    {
        [JsonProperty("TextMessages")]
        public List<TextMessage> Messages { get; set; }
        
        /// <summary>
        /// Processes the class, determining if the message is Server or Client based on the submitted subject number
        /// </summary>
        /// <param name="subjectNumber">Subject Number</param>
        public void PreprocessMessages(string subjectNumber) {
            
            // Null or empty lists are left as they are.
            if (Messages != null && Messages.Count  > 0) {
                
                foreach (var message in Messages) {

                    // A message counts as from the server when its To contains the subject number;
                    // a null To throws, and an empty subjectNumber marks every message as server.
                    if (message.To.Contains(subjectNumber)) {
                        message.IsSentFromServer = true;
                    } else {
                        message.IsSentFromServer = false;
                    }
                }
            }
        }
    }
}
