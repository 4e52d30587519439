/*
 * Backs a single-choice question that also accepts a free-text "other" answer, with both stored in
 * the shared petition answers under the question id. A stored value that parses as an integer is
 * treated as an answer id and reselected; anything else is restored as other text. Saving prefers
 * the selected answer's id and falls back to the other text, marking that entry as an other
 * answer. The constructor also picks a one- or three-column layout.
 */
using TalviBex.Model;
using CommunityToolkit.Maui.Converters;
using System.Runtime.CompilerServices;
using TalviBex;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class StandardOtherViewModel : QuestionsViewModel
    {
        Question standardQuestion;
        int itemsPerRow;
        List<Answer> questionAnswers;
        string questionText;
        Answer selectedAnswer;
        string otherText;
        Color _borderColor = Colors.Green;

        public StandardOtherViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers, bool areMultipleColumnsAllowed = false) : base(null)
        {
            this.SurveyAnswers = SurveyAnswers;

            Answers = answers;
            QuestionText = GetQuestionText(question);
            standardQuestion = question;
            PrefillAnswerIfAny();

            BorderColor = GlobalPetition.GetAppThemeColor();

            if (areMultipleColumnsAllowed)
            { 
                // Three columns only for at least three answers whose longest value is at most 6
                // characters; values Yes, No and Maybe give 3, while one 7-character value forces
                // 1.
                ItemsPerRow = Answers.Count >= 3 && Answers.Max(x => x.Value.Length) <= 6 ? 3 : 1;
            }
            else
            {
                ItemsPerRow = 1;
            }
        }

        public bool ValidateAndSave()
        {
            // The question counts as answered if an answer is picked or the other text has
            // non-whitespace content.
            if (standardQuestion.Required && SelectedAnswer == null && string.IsNullOrWhiteSpace(OtherText))
            {
                ShowToast($"{standardQuestion.Title} is a required field.");
                return false;
            }
            
            if (SelectedAnswer != null)
            {
                Utils.Logger.CaptureMessage("Saving standard answer " + SelectedAnswer.Value + " for question " + standardQuestion.Title, Microsoft.Extensions.Logging.LogLevel.Information);
                SurveyAnswers.UpsertAnswer(new QuestionAnswer(standardQuestion.Id, SelectedAnswer.Id.ToString()));
            }
            else
            {
                // Also reached when nothing is chosen on an optional question, so the other text,
                // possibly null or blank, is still upserted as an other answer.
                Utils.Logger.CaptureMessage("Saving standard answer " + OtherText + " for question " + standardQuestion.Title, Microsoft.Extensions.Logging.LogLevel.Information);
                SurveyAnswers.UpsertAnswer(new QuestionAnswer(standardQuestion.Id, OtherText) { IsOtherAnswer = true });
            }
            
            return true;
        }

        public async override Task AutoFillFromSubject(Subject subject)
        {
            SelectedAnswer = subject.TryGetSelectedAnswerFor(standardQuestion, Answers);
        }

        public void PrefillAnswerIfAny()
        {
            var answer = SurveyAnswers.GetAnswerForQuestion(standardQuestion);

            if (answer != null)
            {
                Utils.Logger.CaptureMessage("Prefilling answer for question " + standardQuestion.Text, Microsoft.Extensions.Logging.LogLevel.Information);

                // Other text that is all digits, such as "42", is read as an id; if no answer has
                // id 42, neither field is filled.
                if (int.TryParse(answer, out int answerId))
                {
                    var matchAnswer = Answers.Find(qa => qa.Id == answerId);
                    if (matchAnswer != null) SelectedAnswer = matchAnswer;
                }
                else
                {
                    OtherText = answer;
                }
            }
        }

        #region PROPERTIES
        public int ItemsPerRow { get => itemsPerRow; set => SetProperty(ref itemsPerRow, value); }
        public List<Answer> Answers { get => questionAnswers; set => SetProperty(ref questionAnswers, value); }
        public string QuestionText { get => questionText; set => SetProperty(ref questionText, value); }
        public Answer SelectedAnswer { get => selectedAnswer; set => SetProperty(ref selectedAnswer, value); }
        public Color BorderColor { get => _borderColor; set => SetProperty(ref _borderColor, value); } 
        public string OtherText { get => otherText; set => SetProperty(ref otherText, value); }
        #endregion
    }
}
