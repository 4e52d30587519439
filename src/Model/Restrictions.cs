using Newtonsoft.Json;
using System.Collections.Generic;

namespace TalviBex.Model
{
    /// <summary>
    /// Data Model for the Restrictions Json THis is a subproperty of the Question Json
    /// </summary>
    public class Restrictions
    {

        public List<Restriction> QuestionRestrictions { get; set; }

        /// <summary>
        /// Stores the list as given without copying, so later changes to the caller's list show
        /// here.
        /// </summary>
        public Restrictions(List<Restriction> questionRestrictions)
        {
            this.QuestionRestrictions = questionRestrictions;
        }
    }
}
