/*
 * Holds a petition's questions, answers, products, knock statuses and several property lists, and
 * answers lookups over them. Most helpers scan a list with Find or FindAll, which return the first
 * match or every match in list order. Script properties act as a key/value store matched on name
 * ignoring case. The string getter feeds the JSON, colour and marketing helpers, and the boolean
 * getter drives payment types, backup processing and autofill. Translations come from question and
 * answer properties named Constants.Properties.Translations, whose Value is a JSON list of which
 * only the first entry is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviBex.Utils;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using SQLite;

namespace TalviBex.Model
{
    public class Petition
    {
        /// <summary>
        /// Id is both the JSON key and, through the SQLite attribute, the local table's primary
        /// key, so it must be unique among stored petitions.
        /// </summary>
        [PrimaryKey, JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Introduction")]
        public string Introduction { get; set; }

        [JsonProperty("Signature")]
        public bool Signature { get; set; }

        [JsonProperty("Walklist")]
        public bool Walklist { get; set; }

        [JsonProperty("CreditCheck")]
        public bool CreditCheck { get; set; }

        /// <summary>
        /// Mapped from the JSON key "Petition". C# does not allow a member to share its enclosing
        /// class's name, so the property is called PetitionValue.
        /// </summary>
        [JsonProperty("Petition")]
        public string PetitionValue { get; set; }
        
        [JsonProperty("Questions")]
        public List<Question> Questions { get; set; }

        [JsonProperty("Answers")]
        public List<Answer> Answers { get; set; }

        [JsonProperty("UserFirstName")]
        public string UserFirstName { get; set; }

        [JsonProperty("UserLastName")]
        public string UserLastName { get; set; }
        
        [JsonProperty("POS")]
        public bool POS { get; set; }
        
        [JsonProperty("Products")]
        public List<Product> Products { get; set; }

        [JsonProperty("Reservation")]
        public bool Reservation { get; set; }

        [JsonProperty("Bidirectional")]
        public bool Bidirectional { get; set; }

        [JsonProperty("LocationList")]
        public bool LocationList { get; set; }

        [JsonProperty("ScriptProperties")]
        public List<ScriptProperty> ScriptProperties { get; set; }

        [JsonProperty("QuestionProperties")]
        public List<QuestionProperty> QuestionProperties { get; set; }
        
        [JsonProperty("AnswerProperties")]
        public List<AnswerProperty> AnswerProperties { get; set; }

        [JsonProperty("ProductProperties")]
        public List<ProductProperty> ProductProperties { get; set; }
        
        [JsonProperty("UserProperties")]
        public List<UserProperty> UserProperties { get; set; }

        [JsonProperty("KnockStatuses")]
        public List<KnockStatus> KnockStatuses { get; set; }
        
        /// <summary>
        /// Nullable, so a missing or null PaymentProcessorId stays null instead of becoming zero.
        /// </summary>
        [JsonProperty("PaymentProcessorId")]
        public int? PaymentProcessorId { get; set; }

        [JsonProperty("CampaignID")]
        public int CampaignID { get; set; }

        [JsonProperty("CampaignName")]
        public string CampaignName { get; set; }
        
        [JsonProperty("CrewNotes")]
        public string CrewNotes { get; set; }
        
        [JsonProperty("IsTraining")]
        public bool IsTraining { get; set; }
        
        [JsonProperty("LocationName")]
        public string LocationName { get; set; }
        
        [JsonProperty("PaymentProcessors")]
        public List<PaymentProcessor> PaymentProcessors { get; set; }
        
        [JsonProperty("PaymentProcessorUser")]
        public string PaymentProcessorUser { get; set; }
        
        [JsonProperty("PaymentProcessorPassword")]
        public string PaymentProcessorPassword { get; set; }
        
        /// <summary>
        /// Returns the Name of every knock status except those whose LocalId is 14, in list order.
        /// </summary>
        public List<string> GetAvailableKnockStatuses()
        {
            var names = new List<string>();

            foreach (KnockStatus knockStatus in this.KnockStatuses)
            {
                if (knockStatus.LocalId != 14)
                {
                    names.Add(knockStatus.Name);
                }
            }

            return names;
        }

        /// <summary>
        /// Unlike GetAvailableKnockStatuses, this keeps every status, including the one with
        /// LocalId 14.
        /// </summary>
        public List<string> GetKnockStatuses()
        {
            List<String> names = new List<string>();

            foreach (var status in KnockStatuses)
            {
                names.Add(status.Name);
            }

            return names;
        }

        /// <summary>
        /// Matching on Name is exact and case-sensitive, and the first match wins. A null list and
        /// an unmatched name both return -1, so the caller cannot tell these cases apart.
        /// </summary>
        public int GetKnockStatusId(String knockname)
        {
            if (KnockStatuses == null)
            {
                return -1;
            }

            KnockStatus knockStatus = KnockStatuses.Find(k => k.Name.Equals(knockname));
            if (knockStatus != null)
            {
                Logger.CaptureMessage("Knock found with knockname " + knockname);
                return knockStatus.LocalId;
            }

            Logger.CaptureMessage("Knock not found. Returning -1");
            return -1; // unknown/other knockstatus
        }

        /// <summary>
        /// Picks contact-info questions by fixed variable names and returns them in the sequence
        /// written below, from first name through date of birth. That order ignores the questions'
        /// Order values and their positions in Questions, and a variable shared by several
        /// questions contributes only its first.
        /// </summary>
        public List<Question> GetContactInfoQuestiona()
        {
            List<Question> questions = new List<Question>();
            Question firstNameQuestion = Questions.Find(q => q.Variable == "$FIRST_NAME");
            Question lastNameQuestion = Questions.Find(q => q.Variable == "$LAST_NAME");
            Question addressQuestion = Questions.Find(q => q.Variable == "$ADDRESS");
            Question apartmentQuestion = Questions.Find(q => q.Variable == "$APARTMENT");
            Question cityQuestion = Questions.Find(q => q.Variable == "$CITY");
            Question stateQuestion = Questions.Find(q => q.Variable == "$STATE");
            Question zipQuestion = Questions.Find(q => q.Variable == "$ZIP");
            Question homeQuestion = Questions.Find(q => q.Variable == "$HOME");
            Question cellQuestion = Questions.Find(q => q.Variable == "$CELL");
            Question birthdateQuestion = Questions.Find(q => q.Variable == "$DATE_OF_BIRTH");
            
            questions.AddIfNotNull(firstNameQuestion);
            questions.AddIfNotNull(lastNameQuestion);
            questions.AddIfNotNull(addressQuestion);
            questions.AddIfNotNull(apartmentQuestion);
            questions.AddIfNotNull(cityQuestion);
            questions.AddIfNotNull(stateQuestion);
            questions.AddIfNotNull(zipQuestion);
            questions.AddIfNotNull(homeQuestion);
            questions.AddIfNotNull(cellQuestion);
            questions.AddIfNotNull(birthdateQuestion);
            
            return questions;
        }
        
        /// <summary>
        /// Filters on each question's IsMagicContactInfoQuestion flag. The LINQ query is deferred,
        /// so it reads Questions when enumerated, not when this method is called.
        /// </summary>
        public IEnumerable<Question> GetMagicContactInfoQuestions()
        {
            return Questions.Where((x) => x.IsMagicContactInfoQuestion);
        }

        /// <summary>
        /// Returns the first question whose Variable equals the argument, or null; this has the
        /// same effect as FirstOrDefault over the filter.
        /// </summary>
        public Question GetQuestion(string variable)
        {
            var resultList = this.Questions.Where((x) => x.Variable == variable);
            
            if (!resultList.Any())
            {
                return null;
            }
            
            return resultList.First();
        }

        /// <summary>
        /// Sorts by Order first and then keeps the questions whose Magic is false. OrderBy is
        /// stable, so questions with equal Order values keep their list order.
        /// </summary>
        public List<Question> GetNonMagicQuestions()
        {
            return this.Questions.OrderBy(q => q.Order).ToList().FindAll(q => q.Magic == false);
        }

        /// <summary>
        /// Finds the first property whose name matches, ignoring case. Boolean.Parse accepts only
        /// true or false, in any case and with surrounding white space, so "TRUE" gives true.
        /// Values such as "1" or "yes", or a null Value, throw; the exception is logged and the
        /// method returns false. A missing property also returns false.
        /// </summary>
        public bool GetBooleanScriptProperty(string propertyName)
        {
            var property =
                ScriptProperties.Find(prop => string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                return false;
            }
            
            try
            {
                return Boolean.Parse(property.Value);
            }
            catch (Exception e)
            {
                Logger.CaptureException(e, "Boolean proeprty parse error. Returning false.");
                return false;
            }
        }

        /// <summary>
        /// Checks existence only, so a property whose Value is null or empty still counts as
        /// present.
        /// </summary>
        public bool ScriptPropertyExists(string propertyName)
        {
            var property =
                ScriptProperties.Find(prop => string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            return property != null;
        }

        /// <summary>
        /// Returns the raw Value of the first name match ignoring case, or null when there is none,
        /// so a null result can mean either an absent property or a stored null.
        /// </summary>
        public string GetStringScriptProperty(string propertyName)
        {
            var property =
                ScriptProperties.Find(prop => string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                return null;
            }

            return property.Value;
        }

        /// <summary>
        /// Deserializes the property's Value with Newtonsoft. An absent property gives default(T),
        /// which is null for reference types and zero for numbers, while malformed JSON throws to
        /// the caller.
        /// </summary>
        public T GetJsonStringScriptProperty<T>(string propertyName)
        {
            string jsonValue = this.GetStringScriptProperty(propertyName);
            if (jsonValue == null)
            {
                return default(T);
            }

            return JsonConvert.DeserializeObject<T>(jsonValue);
        }
        
        /// <summary>
        /// Collects the Value of every property with that name, ignoring case, in list order and
        /// keeping duplicates. FindAll never returns null, so the guard fires only on zero matches,
        /// and that case returns null instead of an empty list.
        /// </summary>
        public List<string> GetStringArrayScriptProperty(string propertyName)
        {
            var properties =
                ScriptProperties.FindAll(prop => string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            
            if (properties == null || properties.Count == 0)
            {
                return null;
            }

            var results = new List<string>();
            
            foreach (var property in properties)
            {
                results.Add(property.Value);
            }

            return results;
        }

        /// <summary>
        /// -1 marks a missing property, but int.TryParse writes 0 to result when parsing fails. A
        /// present but non-numeric Value such as "abc" therefore returns 0, not -1.
        /// </summary>
        public int GetIntScriptProperty(string propertyName)
        {
            var result = -1;
            var property =
                ScriptProperties.Find(prop => string.Equals(prop.Name, propertyName, StringComparison.OrdinalIgnoreCase));
            if (property == null)
            {
                return result;
            }
            int.TryParse(property.Value, out result);
            return result;
        }

        /// <summary>
        /// Finds the first property of this question named Constants.Properties.Translations and
        /// parses its Value as a JSON list of TranslationProperty. The returned list holds at most
        /// that list's first entry. No property, or an empty JSON list, gives an empty list, never
        /// null.
        /// </summary>
        public List<TranslationProperty> GetTranslationsForQuestion(Question question)
        {
            List<TranslationProperty> translationList = new List<TranslationProperty>();
            var questionProperty = QuestionProperties.Find(p =>
                p.QuestionId == question.Id && p.Name != null && p.Name == Constants.Properties.Translations);
            if (questionProperty != null && questionProperty.Name.Equals(Constants.Properties.Translations))
            {
                List<TranslationProperty>  translations = JsonConvert.DeserializeObject<List<TranslationProperty>>(questionProperty.Value);

                if (translations != null && translations.Count > 0)
                {
                    translationList.Add(translations[0]);
                }
            }
            return translationList;
        }

        /// <summary>
        /// Uses translatedQuestion.Title from the first translation and falls back to the
        /// question's own Title.
        /// </summary>
        public string GetTranslatedTitleForQuestion(Question question)
        {
            List<TranslationProperty> translationPropList = GetTranslationsForQuestion(question);

            if (translationPropList != null && translationPropList.Count > 0)
            {
                return translationPropList[0].translatedQuestion.Title;
            }
            return question.Title;
        }

        /// <summary>
        /// The translated text comes from translatedQuestion.Description, and the fallback is
        /// question.Text.
        /// </summary>
        public string GetTranslatedTextForQuestion(Question question)
        {
            List<TranslationProperty> translationPropList = GetTranslationsForQuestion(question);

            if (translationPropList != null && translationPropList.Count > 0)
            {
                return translationPropList[0].translatedQuestion.Description;
            }
            return question.Text;
        }

        /// <summary>
        /// Answers link to questions by id; this returns every answer whose Question equals
        /// question.Id, in list order.
        /// </summary>
        public List<Answer> GetAnswers(Question question)
        {
            return this.Answers.FindAll(
                answer => answer.Question == question.Id);
        }

        /// <summary>
        /// Only answers that have a translations property appear in the result, so it can be
        /// shorter than GetAnswers. Each is a new Answer with the same Id, Question and Branch. Its
        /// Value is the first translation's translatedQuestion.Value when that is non-null, and the
        /// original Value otherwise.
        /// </summary>
        public List<Answer> GetTranslatedAnswersForQuestion(Question question)
        {
            List<Answer> translatedAnswersList = new List<Answer>();

            List<Answer> answers = GetAnswers(question);
                foreach (Answer ans in answers)
                {
                    var answerTranslationProperty = AnswerProperties.Find(p =>
                    p.AnswerId == ans.Id && p.Name != null && p.Name == Constants.Properties.Translations);
                    
                    if (answerTranslationProperty != null && answerTranslationProperty.Name.Equals(Constants.Properties.Translations))
                    {
                        List<TranslationProperty>  translationList = JsonConvert.DeserializeObject<List<TranslationProperty>>(answerTranslationProperty.Value);
                        Answer translatedAnswer = new Answer(ans.Id, ans.Question, ans.Value, ans.Branch);

                        if (translationList != null && translationList.Count > 0)
                        {
                            TranslationProperty translationPropertyAnswer = translationList[0];
                            if (translationPropertyAnswer.translatedQuestion.Value != null)
                            {
                                translatedAnswer = new Answer(ans.Id, ans.Question, translationPropertyAnswer.translatedQuestion.Value, ans.Branch);
                            }
                        }
                        translatedAnswersList.Add(translatedAnswer);
                    }
                }
            return translatedAnswersList;
        }

        /// <summary>
        /// Returns the distinct Recurring values in first-seen order; products tagged Monthly,
        /// Once, Monthly give Monthly, Once. A null Products list gives an empty list.
        /// </summary>
        public List<string> GetRecurringTypes()
        {
            var recurringTypes = new List<string>();
            if (Products != null)
            {
                foreach (var product in Products)
                {
                    if (!recurringTypes.Contains(product.Recurring))
                    {
                        recurringTypes.Add(product.Recurring);
                    }
                }
            }
            
            return recurringTypes;
        }

        /// <summary>
        /// The match on Recurring is exact and case-sensitive, so the argument should be a value
        /// returned by GetRecurringTypes. The trailing ToList copies the list that FindAll already
        /// built.
        /// </summary>
        public List<Product> GetProductsForRecurringType(string recurringType)
        {
            return this.Products.FindAll(product => product.Recurring.Equals(recurringType)).ToList();
        }

        /// <summary>
        /// An iterator that always yields Credit Card, E-Check and Cash, in that order. It reads
        /// the Disable properties again on every enumeration, and an option is disabled only when
        /// its property parses as true.
        /// </summary>
        public IEnumerable<PaymentType> GetPaymentTypes()
        {
            yield return new PaymentType("Credit Card", !this.GetBooleanScriptProperty("DisableCreditCard"));
            yield return new PaymentType("E-Check", !this.GetBooleanScriptProperty("DisableEcheck"));
            yield return new PaymentType("Cash", !this.GetBooleanScriptProperty("DisableCash"));
        }

        public Question GetQuestionWithVarName(string variableName)
        {
            return this.Questions.Find(q => q.Variable.Equals(variableName));
        }

        /// <summary>
        /// True only when a $COLLECTED question exists and its IsYesNo returns true.
        /// </summary>
        public bool IsQuickSurveyEnabled()
        {
            Question question = this.GetQuestionWithVarName("$COLLECTED");
            if (question != null && question.IsYesNo())
            {
                return true;
            }
            
            return false;
        }

        public bool IsBackupPaymentProcessingEnabled()
        {
            return this.GetBooleanScriptProperty("BackupPaymentProcessingEnabled");
        }

        /// <summary>
        /// Reads a hex string from the property named by Constants.Properties.AppColorMainTheme and
        /// converts it with Color.FromHex. A missing property or a null colour falls back to
        /// Constants.Colors.AppThemeColor.
        /// </summary>
        public Color GetAppThemeColor()
        {
            var colorValue = this.GetStringScriptProperty(Constants.Properties.AppColorMainTheme);
            if (colorValue != null)
            {
                var color = Color.FromHex(colorValue);
                if (color != null)
                {
                    return color;
                }
            }

            return Constants.Colors.AppThemeColor;
        }
        
        /// <summary>
        /// Returns every question whose Variable starts with the given question's Variable, sorted
        /// by Order, so the question itself is included when it is in Questions. For example,
        /// $PHONE picks up $PHONE and $PHONE_TYPE. A null question gives an empty list.
        /// </summary>
        public List<Question> GetScreenQuestionsForQuestion(Question question)
        {
            if (question == null)
            {
                return new List<Question>();
            }

            var screenQuestions = Questions.FindAll(q => q != null && q.Variable != null && q.Variable.StartsWith(question.Variable));
            return screenQuestions.OrderBy(x => x.Order).ToList();
        }
        
        public List<string> GetMarketingMaterialUrls()
        {
            return this.GetStringArrayScriptProperty("marketing");
        }

        /// <summary>
        /// True when one or more "marketing" properties exist; the null guard is needed because
        /// GetStringArrayScriptProperty returns null when there are none.
        /// </summary>
        public bool HasMarketingMaterialsAvailable
        {
            get
            {
                var materials = this.GetMarketingMaterialUrls();
                if (materials == null)
                {
                    return false;
                }
               
                return materials.Any();
            }
        }
        
        /// <summary>
        /// Available by default; only a DisableAutofillContactInfo property that parses as true
        /// turns it off.
        /// </summary>
        public bool IsAutofillContactInfoAvailable
        {
            get { return !GetBooleanScriptProperty("DisableAutofillContactInfo"); }
        }

    }
}
