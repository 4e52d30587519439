/*
 * Backs a single-choice question whose answer is stored in the shared petition answers as the
 * chosen answer's id in text form. The constructor restores a stored id by finding the matching
 * answer, takes the theme colour, and picks a one- or three-column layout. ValidateAndSave rejects
 * a missing choice only when the question is required. With no choice on an optional question, it
 * stores nothing and still returns true.
 */
using TalviBex.Model;
using CommunityToolkit.Maui.Converters;
using System.Runtime.CompilerServices;
using TalviBex;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class StandardQuestionViewModel : QuestionsViewModel
    {
        Question standardQuestion;
        int itemsPerRow;
        List<Answer> questionAnswers;
        string questionText;
        Answer selectedAnswer;

        /// <summary>
        /// Green only until the constructor sets the theme colour.
        /// </summary>
        Color _borderColor = Colors.Green;

        public StandardQuestionViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers, bool areMultipleColumnsAllowed = false) : base(null)
        {
            this.SurveyAnswers = SurveyAnswers;

            Answers = answers;
            QuestionText = GetQuestionText(question);
            standardQuestion = question;
            PrefillAnswerIfAny();

            BorderColor = GlobalPetition.GetAppThemeColor();

            if (areMultipleColumnsAllowed)
            {
                // At least three answers, each with a value of at most 6 characters, give 3 per
                // row; checking Count first keeps Max off an empty list, where it would throw.
                ItemsPerRow = Answers.Count >= 3 && Answers.Max(x => x.Value.Length) <= 6 ? 3 : 1;
            }
            else
            {
                ItemsPerRow = 1;
            }
        }

        public bool ValidateAndSave()
        {
            if (standardQuestion.Required && SelectedAnswer == null)
            {
                ShowToast($"{standardQuestion.Title} is a required field.");
                return false;
            }

            // Skipping the upsert leaves any answer already stored for this question in place.
            if (SelectedAnswer != null)
            {
                Utils.Logger.CaptureMessage("Saving standard answer " + SelectedAnswer.Value + " for question " + standardQuestion.Title, Microsoft.Extensions.Logging.LogLevel.Information);
                SurveyAnswers.UpsertAnswer(new QuestionAnswer(standardQuestion.Id, SelectedAnswer.Id.ToString()));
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
                    
                // A stored "7" selects the first answer with Id 7; a stored value that is not an
                // integer makes int.Parse throw.
                var matchAnswer = Answers.Find(qa => qa.Id == int.Parse(answer));
                if (matchAnswer != null) SelectedAnswer = matchAnswer;
            }
        }

        #region PROPERTIES
        public int ItemsPerRow { get => itemsPerRow; set => SetProperty(ref itemsPerRow, value); }
        public List<Answer> Answers { get => questionAnswers; set => SetProperty(ref questionAnswers, value); }
        public string QuestionText { get => questionText; set => SetProperty(ref questionText, value); }
        public Answer SelectedAnswer { get => selectedAnswer; set => SetProperty(ref selectedAnswer, value); }
        public Color BorderColor { get => _borderColor; set => SetProperty(ref _borderColor, value); }
        #endregion
    }
}
