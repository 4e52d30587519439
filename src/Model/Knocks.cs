/*
 * Batch wrapper for knock events; the constructor makes the list start empty rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalviBex.Model
{
    public class Knocks
    {
        public Knocks()
        {
            knocks = new List<KnockEventRequest>();
        }
        [JsonProperty("knocks")]
        public List<KnockEventRequest> knocks { get; set; }
    }
}
