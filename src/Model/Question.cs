using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;

namespace TalviBex.Model {
    /// <summary>
    /// Data Model for the Question table in the database
    /// </summary>
    [DebuggerDisplay("Type: {Type}")]
    public class Question {

        //Constants used for Contact Info Questions
        public const string FIRST_NAME = "$FIRST_NAME";
        public const string LAST_NAME = "$LAST_NAME";
        public const string ADDRESS = "$ADDRESS";
        public const string ADDRESS_2 = "$APARTMENT";
        public const string CITY = "$CITY";
        public const string STATE = "$STATE";
        public const string ZIP = "$ZIP";
        public const string HOME = "$HOME";
        public const string CELL = "$CELL";
        public const string EMAIL = "$EMAIL";
        public const string DATE_OF_BIRTH = "$DATE_OF_BIRTH";
        public const string AGE = "$AGE";
        public const string LOCATION = "$LOCATION";

        //Magic Question Types
        public static string CONTACT_INFO_MAGIC_PREFIX = "$ContactInfo_";
        /// <summary>
        /// These are static fields, not constants, so any code can reassign them and change every
        /// Is... check that reads them.
        /// </summary>
        public static string SINGLE_LINE = "FreeFormSingleLine";
        public static string MULTI_LINE = "FreeFormMultiLine";
        public static string STANDARD = "Standard";
        public const string CONTACT_INFO = "ContactInfo";
        public static string CHECKBOX = "Checkbox";
        public static string QUEUECARD = "QueueCard";
        public static string SIGNATURE = "Signature";
        public static string PDF = "PDF";
        public static string PICTURE = "Picture";
        public static string STANDARD_MULTIPLE = "StandardMultiple";
        public static string LANGUAGE = "Language";
        public static string DONATION = "Donation";
        public static string YESNO = "NewYesNo";
        public static string SCREEN = "Screen";
        public static string STANDARD_OTHER = "StandardOther";
        public static string DATE = "Date";

        /// <summary>
        ///  ID of this question
        /// </summary>
        [JsonProperty("Id")]
        public int Id { get; set; }

        /// <summary>
        ///  The id of this question's type
        /// </summary>
        [JsonProperty("TypeId")]
        public int TypeId { get; set; }

        /// <summary>
        ///  The order this question will be asked in relation to other questions
        /// </summary>
        [JsonProperty("Order")]
        public int Order { get; set; }

        /// <summary>
        /// Flag if this question is required to be answered by the subject
        /// </summary>
        [JsonProperty("Required")]
        public bool Required { get; set; }
        
        /// <summary>
        /// Flag if this question is part of the smart Magic (autpopulating contact info)
        /// </summary>
        [JsonProperty("Magic")]
        public bool Magic { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        [JsonProperty("Type")]
        public string Type { get; set; }

        [JsonProperty("Text")]
        public string Text { get; set; }

        [JsonProperty("Variable")]
        public string Variable { get; set; }

        [JsonProperty("QuestionTally")]
        public bool QuestionTally { get; set; }

        [JsonProperty("Restrictions")]
        public string Restrictions { get; set; }

        [JsonProperty("Hidden")]
        public bool Hidden { get; set; }

        [JsonProperty("EnableBarcode")]
        public bool EnableBarcode { get; set; }
        
        /// <summary>
        /// This is the id of the branching question that will determine which question ID to go to next
        /// </summary>
        [JsonProperty("Branch")]
        public int Branch { get; set; }

        /// <summary>
        /// This indicate the minimum number that should be selected
        /// </summary>

        [JsonProperty("MinAnswers")]
        public int? MinAnswers { get; set; }

        /// <summary>
        /// This indicate the maximum number that should be selected
        /// </summary>
        [JsonProperty("MaxAnswers")]
        public int? MaxAnswers { get; set; }

        /// <summary>
        /// Checks if this question is part of the Contact Info Magic section.
        /// </summary>
        /// <returns>Flag</returns>
        public bool IsContactInfoQuestion() {
           // EMAIL, AGE and LOCATION are not in this list, so an email question is never treated
           // as contact info here even though IsEmail exists.
           return Variable == FIRST_NAME || Variable == LAST_NAME || Variable == ADDRESS || Variable == ADDRESS_2 || Variable == CITY || Variable == STATE || Variable == ZIP || Variable == HOME || Variable == CELL || Variable == DATE_OF_BIRTH;
        }

        public bool IsContactInfo() {
            // Type comparisons are ordinal and case-sensitive, so "contactinfo" from the server
            // matches none of these checks.
            return Type == CONTACT_INFO;
        }

        public bool IsSingleLine() {
            return Type == SINGLE_LINE;
        }

        public bool IsStandard() {
            return Type == STANDARD;
        }

        public bool IsMultiLine() {
            return Type == MULTI_LINE;
        }

        public bool IsCheckbox() {
            return Type == CHECKBOX;
        }

        public bool IsQueuecard() {
            return Type == QUEUECARD;
        }

        public bool IsSignature() {
            return Type == SIGNATURE;
        }

        public bool IsPDF() {
            return Type == PDF;
        }

        public bool IsPicture() {
            return Type == PICTURE;
        }

        public bool IsStandardMultiple() {
           return Type == STANDARD_MULTIPLE;
        }

        public bool IsLanguage() {
            return Type == LANGUAGE;
        }

        public bool IsYesNo() {
            return Type == YESNO;
        }

        public bool IsScreen() {
            return Type == SCREEN;
        }
        public bool IsDate() {
            return Type == DATE;
        }

        public bool IsStandardOther() {
            return Type == STANDARD_OTHER;
        }

        /// <summary>
        /// Checks if this question is part of the Magic Contact Info Magic section.
        /// </summary>
        /// <returns>Flag</returns>
        [JsonIgnore]
        public bool IsMagicContactInfoQuestion {

            // Throws if Magic is true and Variable is null; both conditions must hold for the
            // question to count as magic.
            get { return Magic && (Variable.StartsWith(CONTACT_INFO_MAGIC_PREFIX));  }
        }

        [JsonIgnore]
        public string MagicContactInfoVariable {
            
            // Strips every occurrence of the prefix, not just the leading one; "$ContactInfo_CITY"
            // yields "CITY". Returns null for non-magic questions.
            get {
                if (!IsMagicContactInfoQuestion) return null;
                return Variable.Replace(CONTACT_INFO_MAGIC_PREFIX, string.Empty);
            }
     
        }
        
        /// <summary>
        /// Restrictions holds a JSON array string; null, empty or a JSON "null" all give a null
        /// result, while malformed JSON throws from the deserializer.
        /// </summary>
        public Restrictions GetRestrictions() {
            if (Restrictions != null && Restrictions.Length > 0) {
                List<Restriction> questionRestrictions = JsonConvert.DeserializeObject<List<Restriction>>(Restrictions);
                if (questionRestrictions != null) return new Restrictions(questionRestrictions);
            }
            
            return null;    
        }

        /////////////Helper Functions///////////////////////
        public bool IsFirstName() {
            // These helpers call Equals on Variable, so they throw when Variable is null, unlike
            // IsContactInfoQuestion which uses ==.
            return Variable.Equals(FIRST_NAME);
        }

        public bool IsLastName() {
            return Variable.Equals(LAST_NAME);
        }

        public bool IsAddress() {
            return Variable.Equals(ADDRESS);
        }

        public bool IsAddress2() {
            return Variable.Equals(ADDRESS_2);
        }

        public bool IsCity() {
            return Variable.Equals(CITY);
        }

        public bool IsState() {
            return Variable.Equals(STATE);
        }

        public bool IsZip() {
            return Variable.Equals(ZIP);
        }

        public bool IsDateOfBirth() {
            return Variable.Equals(DATE_OF_BIRTH);
        }

        public bool IsHomePhone() {
           return Variable.Equals(HOME);
        }

        public bool IsCellPhone() {
            return Variable.Equals(CELL);
        }

        public bool IsEmail() {
            return Variable.Equals(EMAIL);
        }

        /// <summary>
        /// Throws when Type is null, unlike the other type checks above that use ==.
        /// </summary>
        public bool IsDonation() {
            return Type.Equals(DONATION);
        }
    }
}
