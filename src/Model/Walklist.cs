using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalviBex.Model
{
    /// <summary>
    /// Data Model for the walklist JSON returned by the server
    /// </summary>
    public class Walklist
    {

        [JsonProperty("Walklist")]
        public List<Subject> Subjects { get; set; }

        public void KnockSubject(Subject subject)
        {

            // Matches by reference only, so a copy of a subject with equal data is not found and
            // nothing is marked. Throws if Subjects is null.
            subject = Subjects.Find(updatedSubject => updatedSubject == subject);

            if (subject != null)
            {
                // Status is set to the code "101" on the instance held in Subjects.
                subject.Status = "101";
            }
        }

       
    }
}
