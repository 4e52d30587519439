/*
 * Backs a multiple-choice question whose selections are stored in the shared petition answers as
 * one bracketed string of quoted answer ids. The constructor restores any stored selection by
 * matching the quoted ids against the offered answers, then takes the theme colour for the border.
 * ValidateAndSave checks the required flag, then the minimum selection count, then the maximum. It
 * shows a toast and returns false at the first failure, and only builds and upserts the string
 * when all checks pass.
 */
using System.Collections.ObjectModel;
using TalviBex.Model;
using CommunityToolkit.Maui.Converters;
using System.Runtime.CompilerServices;
using TalviBex;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class StandardMultipleViewModel : QuestionsViewModel
    {
        Question standardMultipleQuestion;
        List<Answer> questionAnswers;
        string questionText;
        ObservableCollection<object> selectedAnswers;

        /// <summary>
        /// Green only until the constructor replaces it with the theme colour.
        /// </summary>
        Color _borderColor = Colors.Green;

        public StandardMultipleViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers) : base(null)
        {
            this.SurveyAnswers = SurveyAnswers;

            Answers = answers;
            QuestionText = GetQuestionText(question);
            standardMultipleQuestion = question;
            PrefillAnswerIfAny();

            BorderColor = GlobalPetition.GetAppThemeColor();
        }

        /// <summary>
        /// An answer counts as selected when its quoted id appears in the stored string, e.g.
        /// "[\"4\",\"11\"]" selects 4 and 11 but not 1.
        /// </summary>
        public void PrefillAnswerIfAny()
        {
            var answer = SurveyAnswers.GetAnswerForQuestion(standardMultipleQuestion);

            if (answer == null)
            {
                // With nothing stored, the selection starts as an empty collection instead of
                // null.
                SelectedAnswers = new ObservableCollection<object>();
                return;
            }
            var ans = Answers.Where(x => answer.Contains($"\"{x.Id}\"")).ToList();
            SelectedAnswers = new ObservableCollection<object>(ans);
        }
        
        public bool ValidateAndSave()
        {
            if (standardMultipleQuestion.Required)
            {
                if (SelectedAnswers == null || SelectedAnswers.Count == 0)
                {
                    ShowToast($"{standardMultipleQuestion.Title} is a required field.");
                    return false;
                }
            }

            // MinAnswers is optional; with MinAnswers 2 and one selection, 2 > 1 and the check
            // fails.
            if (standardMultipleQuestion.MinAnswers.HasValue && (SelectedAnswers == null || standardMultipleQuestion.MinAnswers > SelectedAnswers.Count))
            {
                ShowToast($"You must select at least {standardMultipleQuestion.MinAnswers} answers");
                return false;
            }

            // If either side is null, the lifted comparison is false and the check passes;
            // MaxAnswers 3 with four selections fails.
            if (standardMultipleQuestion.MaxAnswers < SelectedAnswers?.Count)
            {
                ShowToast($"You have selected more than the {standardMultipleQuestion.MaxAnswers} allowed answers");
                return false;
            }
           

            // Selections that are not of type Answer are dropped; ids 4 and 11 become ["4","11"],
            // the form the prefill search looks for.
            var quotedIds = SelectedAnswers.OfType<Answer>().Select(x => $"\"{x.Id}\"");
            var idList = string.Join(",", quotedIds);
            var storedAnswer = $"[{idList}]";
           
            SurveyAnswers.UpsertAnswer(new QuestionAnswer(standardMultipleQuestion.Id, storedAnswer));
            return true;
        }

        #region PROPERTIES
        public List<Answer> Answers { get => questionAnswers; set => SetProperty(ref questionAnswers, value); }
        public string QuestionText { get => questionText; set => SetProperty(ref questionText, value); }
        public ObservableCollection<object> SelectedAnswers { get => selectedAnswers; set => SetProperty(ref selectedAnswers, value); }
        public Color BorderColor { get => _borderColor; set => SetProperty(ref _borderColor, value); }
        #endregion
    }
}
