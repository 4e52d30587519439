/*
 * Collects one survey submission for a subject. The constructor stamps it with location, a fresh
 * GUID, an elapsed-time start and a timestamp. The answer methods keep a list with one
 * QuestionAnswer per question id, matching QuestionAnswer.Question against Question.Id:
 * UpsertAnswer adds or overwrites, RemoveAnswerForQuestion deletes, and GetAnswerForQuestion reads
 * back. Cart and PaymentResponse start null and are set by callers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TalviBex.Utils;
using Newtonsoft.Json;

namespace TalviBex.Model
{

    public class PetitionAnswers
    {
        /// <summary>
        /// This is a public field without JsonProperty, but Newtonsoft still serializes public
        /// fields, so it is sent under the key "Language" and defaults to English.
        /// </summary>
        public String Language = Constants.Language.English;
        /// <summary>
        /// Reads subject.Hid directly, so subject must not be null. Every instance gets a new
        /// MobileSurveyId, so two objects built for the same subject carry different ids.
        /// </summary>
        public PetitionAnswers(Subject subject)
        {
            this.Hid = subject.Hid;
            this.Answers = new List<QuestionAnswer>();
            this.Latitude = DeviceHelper.GetLatitude();
            this.Longitude = DeviceHelper.GetLongitude();
            this.MobileSurveyId = Guid.NewGuid().ToString();
            this.SurveyElapsedTime = new SurveyElapsedTime(DeviceHelper.GetDeviceTime());
            this.Subject = subject;
            // The UTC offset is the device zone's at that instant.
            this.Time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.ffzzz", CultureInfo.GetCultureInfo("en-US"));
            // Type and Uncertainty are the same constants on every submission and are not read
            // from the device.
            this.Type = "Cell";
            this.Uncertainty = 36;
        }

        [JsonProperty("Answers")]
        public List<QuestionAnswer> Answers { get; set;  }

        [JsonProperty("Hid")]
        public int Hid { get; set; }

        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("Latitude")]
        public Double Latitude { get; set; }

        [JsonProperty("Longitude")]
        public Double Longitude { get; set; }

        [JsonProperty("MobileSurveyId")]
        public String MobileSurveyId { get; set; }

        [JsonProperty("SurveyElapsedTime")]
        public SurveyElapsedTime SurveyElapsedTime { get; set; }

        [JsonProperty("Time")]
        public String Time { get; set; }

        [JsonProperty("Type")]
        public String Type { get; set; }

        [JsonProperty("Uncertainty")]
        public int Uncertainty { get; set; }

        [JsonProperty("Subject")]
        public Subject Subject { get; set; }
        
        [JsonProperty("Cart")]
        public Cart Cart { get; set; }

        [JsonProperty("PaymentResponse")]
        public string PaymentResponse { get; set; }

        /// <summary>
        /// Keeps at most one answer per question id. An existing entry has its Answer and StringAnswer
        /// replaced, and the other fields of the incoming object are dropped.
        /// </summary>
        public void UpsertAnswer(QuestionAnswer questionAnswer)
        {
            var oldAnswer = this.Answers.Find(ans => ans.Question == questionAnswer.Question);
            if (oldAnswer != null)
            {
                Logger.CaptureMessage("Updating Question " +
                                      questionAnswer.Question.ToString() + " with new answer : " +
                                      questionAnswer.Answer);
                
                oldAnswer.Answer = questionAnswer.Answer;
                oldAnswer.StringAnswer = questionAnswer.StringAnswer;
                return;
            }
            
            // Answers longer than 1024 characters are logged as "Excluding photos" instead of
            // their content. The ?. operator stops a null Answer from throwing.
            Logger.CaptureMessage("Adding new answer to PetitionAnswers with Question " + questionAnswer.Question + " and answer: " + (questionAnswer.Answer?.Length > 1024 ? "Excluding photos" : questionAnswer.Answer));
            this.Answers.Add(questionAnswer);
        }

        /// <summary>
        /// A null question is ignored. Only the first entry with that id is removed, which is the
        /// only one as long as answers are added through UpsertAnswer.
        /// </summary>
        public void RemoveAnswerForQuestion(Question question)
        {
            if (question != null)
            {
                var ans = this.Answers.Find(qa => qa.Question == question.Id);
                if (ans != null && this.Answers.Contains(ans))
                {
                    Logger.CaptureMessage("Removing question " + ans.Question + " with answer: " + ans.Answer);
                    this.Answers.Remove(ans);
                }
            }
        }

        /// <summary>
        /// Returns the Answer string, not StringAnswer, or null when the question has no entry;
        /// question must not be null.
        /// </summary>
        public String GetAnswerForQuestion(Question question)
        {
            var questionAnswer = this.Answers.Find(qa => qa.Question == question.Id);
            if (questionAnswer != null)
            {
                return questionAnswer.Answer;
            }

            return null;
        }
        
    }
}
