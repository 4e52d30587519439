/*
 * Backs a yes/no question by translating between the offered answers, identified by the values YES
 * and NO, and the stored answer text "1" or "0". The constructor restores a stored value by
 * picking the answer with the matching value, then takes the theme colour. ValidateAndSave
 * requires a choice only for required questions and stores nothing when none is made.
 */
using TalviBex.Model;
using System;
using System.Collections.Generic;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class YesNoViewModel : QuestionsViewModel
    {
        Question yesNoQuestion;
        List<Answer> questionAnswers;
        string questionText;
        Answer selectedAnswer;

        /// <summary>
        /// Green only until the constructor applies the theme colour.
        /// </summary>
        Color _borderColor = Colors.Green;

        public YesNoViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers) : base(null)
        {
            this.SurveyAnswers = SurveyAnswers;

            Answers = answers;
            QuestionText = GetQuestionText(question);
            yesNoQuestion = question;
            PrefillAnswerIfAny();

            BorderColor = GlobalPetition.GetAppThemeColor();
        }

        public bool ValidateAndSave()
        {
            if (yesNoQuestion.Required && SelectedAnswer == null)
            {
                ShowToast($"{yesNoQuestion.Title} is a required field.");
                return false;
            }

            if (SelectedAnswer != null)
            {
                Utils.Logger.CaptureMessage("Saving yes/No answer " + SelectedAnswer.Value + " for question " + yesNoQuestion.Title, Microsoft.Extensions.Logging.LogLevel.Information);

                // Built with only the question id; the answer text is filled in below.
                var questionAnswer = new QuestionAnswer(yesNoQuestion.Id);
                // The comparison is exact and case-sensitive, so any value other than "YES",
                // including "Yes", is saved as "0".
                if (SelectedAnswer.Value == "YES")
                {
                    questionAnswer.Answer = "1";
                }
                else
                {
                    questionAnswer.Answer = "0";
                }
                SurveyAnswers.UpsertAnswer(questionAnswer);
            }

            return true;
        }

        public void PrefillAnswerIfAny()
        {
            var answer = SurveyAnswers.GetAnswerForQuestion(yesNoQuestion);

            if (answer != null)
            {
                Utils.Logger.CaptureMessage("Prefilling answer for question " + yesNoQuestion.Text, Microsoft.Extensions.Logging.LogLevel.Information);
                
                Answer matchAnswer;

                // Only "1" means yes; "0" or any other stored text looks up the NO answer, and a
                // missing match leaves the selection unchanged.
                if (answer.Equals("1")) matchAnswer = Answers.Find(qa => qa.Value.Equals("YES"));
                else matchAnswer = Answers.Find(qa => qa.Value.Equals("NO"));

                if (matchAnswer != null) SelectedAnswer = matchAnswer;
            }
        }

        #region PROPERTIES
        public List<Answer> Answers { get => questionAnswers; set => SetProperty(ref questionAnswers, value); }
        public string QuestionText { get => questionText; set => SetProperty(ref questionText, value); }
        public Answer SelectedAnswer { get => selectedAnswer; set => SetProperty(ref selectedAnswer, value); }
        public Color BorderColor { get => _borderColor; set => SetProperty(ref _borderColor, value); }
        #endregion
    }
}
