/*
 * Holds one SMS message and derives chat-bubble styling from IsSentFromServer: server messages get
 * white text on blue with a wide left margin, others black on light grey with a wide right margin.
 */
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

namespace TalviBex.Model
{

    /// <summary>
    /// Data Model representing a sms text message
    /// </summary>
    public class TextMessage
    {
        public string Id { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string DateSent { get; set; }
        public string DateCreated { get; set; }
        public string Body { get; set; }
        public string Status { get; set; }
        
        /// <summary>
        /// Defaults to true, so a message styles as server-sent until something sets this to false.
        /// </summary>
        public bool IsSentFromServer { get; set; } = true;

        public TextMessage(string id, string from, string to, string dateSent, string dateCreated, string body, string status)
        {
            Id = id;
            From = from;
            To = to;
            DateSent = dateSent;
            DateCreated = dateCreated;
            Body = body;
            Status = status;
        }
      
        /// <summary>
        /// Thickness takes left, top, right, bottom, so 40 on the left pushes server messages
        /// right.
        /// </summary>
        public Thickness GetMargins => IsSentFromServer ? new Thickness(40, 5, 5, 5) :new Thickness(5, 5, 40, 5); 
        public Color GetTextColor => IsSentFromServer ? Color.FromArgb("#ffffff") : Color.FromArgb("#000000");
        public Color GetTextBackground => IsSentFromServer ? Color.FromArgb("#0000ff") : Color.FromArgb("#d3d3d3");
    }
}
