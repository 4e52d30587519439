/*
 * Lets the user pick a language from the question's answers, restoring an earlier pick, and on
 * save stores the answer and switches the survey's language. The stored answer is the answer id as
 * text, which is why prefill parses it back to an int to find the matching entry.
 */
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;
using Constants = TalviBex.Model.Constants;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class LanguageViewModel : QuestionsViewModel
{
    private Question languageQuestion;
    private List<Answer> questionAnswers;
    private string questionText;
    private Answer selectedAnswer;
    private Color _borderColor = Colors.Green;

    public LanguageViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers) : base(null)
    {
        Answers = answers;
        this.SurveyAnswers = SurveyAnswers;
        QuestionText = question.Text;
        languageQuestion = question;
        PrefillAnswerIfAny();
        BorderColor = GlobalPetition.GetAppThemeColor();
    }

    public List<Answer> Answers
    {
        get => questionAnswers;
        set => SetProperty(ref questionAnswers, value);
    }

    public string QuestionText
    {
        get => questionText;
        set => SetProperty(ref questionText, value);
    }

    /// <summary>
    /// Bound to the picker; ValidateAndSave reads it, so null here means nothing was chosen.
    /// </summary>
    public Answer SelectedAnswer
    {
        get => selectedAnswer;
        set => SetProperty(ref selectedAnswer, value);
    }

    public Color BorderColor
    {
        get => _borderColor;
        set => SetProperty(ref _borderColor, value);
    }

    /// <summary>
    /// Returns false only when a required question has no pick. An optional question with no pick
    /// saves nothing and returns true.
    /// </summary>
    public bool ValidateAndSave()
    {
        if(languageQuestion.Required && SelectedAnswer ==null)
        { 
            ShowToast(languageQuestion.Title + " is a required field.");
            return false;
        }
        if(SelectedAnswer!=null)
        {
            Logger.CaptureMessage("Saving language answer "+ SelectedAnswer.Value + " for question " + languageQuestion.Title,LogLevel.Information);
            SurveyAnswers.UpsertAnswer(new QuestionAnswer(languageQuestion.Id,SelectedAnswer.Id.ToString(),SelectedAnswer.Value));
            // The survey language changes only for the Spanish or English values; any other pick
            // keeps the current language.
            if (SelectedAnswer.Value.Equals(Constants.Language.Spanish))
            {
                SurveyAnswers.Language = Constants.Language.Spanish;
            }
            else if (SelectedAnswer.Value.Equals(Constants.Language.English))
            {
                SurveyAnswers.Language = Constants.Language.English;
            }
        }
        return true;
    }

    public void PrefillAnswerIfAny()
    {
        var answer = SurveyAnswers.GetAnswerForQuestion(languageQuestion);
        if (answer != null)
        {
            Logger.CaptureMessage("Prefilling answer for question " + languageQuestion.Text,LogLevel.Information);
            // A stored id that matches no answer leaves the selection empty.
            Answer srcAns = (Answers.Find(qa => qa.Id == int.Parse(answer)));
            if(srcAns!=null)
            {
                SelectedAnswer = srcAns;
            }
        }
    }
}
