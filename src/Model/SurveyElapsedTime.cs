/*
 * Carries a survey's start and end times as strings for JSON; nothing here computes the elapsed
 * span.
 */
using Newtonsoft.Json;

namespace TalviBex.Model
{
    /// <summary>
    /// Data Model for the Survey Elapsed Time JSON object
    /// </summary>
    public class SurveyElapsedTime
    {
        public SurveyElapsedTime()
        {

        }

        public SurveyElapsedTime(string startTime)
        {
            SurveyStartTime = startTime;
        }

        /// <summary>
        /// End time comes before start time here, so passing them in the usual order stores them
        /// reversed.
        /// </summary>
        public SurveyElapsedTime(string endTime, string startTime)
        {
            SurveyEndTime = endTime;
            SurveyStartTime = startTime;
        }

        [JsonProperty("SurveyEndTime")]
        public string SurveyEndTime { get; set; }

        [JsonProperty("SurveyStartTime")]
        public string SurveyStartTime { get; set; }
    }
}
