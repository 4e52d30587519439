/*
 * Holds the state of one free-text question for a view: the text to show, the typed answer, and
 * the saving of that answer into the shared petition answers. On construction it loads any answer
 * already stored for the question, so returning to the question shows the earlier entry.
 * ValidateAndSave refuses an empty answer only when the question is required. Otherwise it upserts
 * whatever text is present, even an empty one. AutoFillFromSubject overwrites the answer with a
 * value taken from the subject.
 */
using TalviBex.Model;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class SingleLineViewModel : QuestionsViewModel
    {    
        Question singleLineQuestion;
        string _questionText;
        /// <summary>
        /// Starts as an empty string, so an untouched optional question saves an empty answer
        /// rather than null.
        /// </summary>
        string _singleLineAnswer = "";
        ReturnType _returnType;
        ReturnType _return_last_one;

        public SingleLineViewModel(Question question, PetitionAnswers SurveyAnswers) : base(null)
        {
            singleLineQuestion = question;
            this.SurveyAnswers = SurveyAnswers;
            QuestionText = GetQuestionText(question);
            // Runs after SurveyAnswers is assigned, because the lookup reads it.
            PrefillAnswerIfAny();
        }
       
        public bool ValidateAndSave()
        {
            if (singleLineQuestion.Required)
            {
                if (SingleLineAnswer == null || SingleLineAnswer.Length == 0)
                {
                    ShowToast($"{singleLineQuestion.Title} is a required field.");
                    return false;
                }
            }

            SurveyAnswers.UpsertAnswer(new QuestionAnswer(singleLineQuestion.Id, SingleLineAnswer));
            return true;
        }

        public void PrefillAnswerIfAny()
        {
            var answer = SurveyAnswers.GetAnswerForQuestion(singleLineQuestion);

            if (answer != null)
            {
                Utils.Logger.CaptureMessage("Prefilling answer for question " + singleLineQuestion.Text, Microsoft.Extensions.Logging.LogLevel.Information);
                SingleLineAnswer = answer;
            }
        }
        public override async Task AutoFillFromSubject(Subject subject)
        {
            SingleLineAnswer = subject.TryGetAutoFillValueFor(singleLineQuestion);
        }

        #region PROPERTIES
        public string QuestionText { get => _questionText; set => SetProperty(ref _questionText, value); }
        public string SingleLineAnswer { get => _singleLineAnswer; set => SetProperty(ref _singleLineAnswer, value); }
        public ReturnType ReturnType { get => _returnType; set => SetProperty(ref _returnType, value); }
        public ReturnType ReturnLastOne { get => _return_last_one; set => SetProperty(ref _return_last_one, value); }
        
        public ICommand NextCommand { get; set; }
        #endregion

    }
}
