/*
 * Holds a free-text answer for a multi-line question, prefilled from any earlier answer and
 * written back to PetitionAnswers on save.
 */
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class MultiLineViewModel : QuestionsViewModel
{
    private Question multiLineQuestion;
    private string _questionText;
    /// <summary>
    /// Starts empty rather than null, so the length check on save works before any input.
    /// </summary>
    private string _multiLineAnswer = "";

    public MultiLineViewModel(Question question, PetitionAnswers SurveyAnswers) : base(null)
    {
        multiLineQuestion = question;
        this.SurveyAnswers = SurveyAnswers;
        QuestionText = GetQuestionText(question);
        PrefillAnswerIfAny();
    }

    public string QuestionText
    {
        get => _questionText;
        set => SetProperty(ref _questionText, value);
    }

    public string MultiLineAnswer
    {
        get => _multiLineAnswer;
        set => SetProperty(ref _multiLineAnswer, value);
    }

    public bool ValidateAndSave()
    {
        // The required check looks only at length, so an answer made of spaces counts as given.
        if (multiLineQuestion.Required && MultiLineAnswer.Length == 0)
        {
            ShowToast(multiLineQuestion.Title + " is a required field.");
            return false;
        } 
        // An optional empty answer is still passed to UpsertAnswer as an empty string.
        SurveyAnswers.UpsertAnswer(new QuestionAnswer(multiLineQuestion.Id, MultiLineAnswer));
        return true;
    }

    public void PrefillAnswerIfAny()
    {
        var answer = SurveyAnswers.GetAnswerForQuestion(multiLineQuestion);
        if (answer != null)
        {
            Logger.CaptureMessage("Prefilling answer for question " + multiLineQuestion.Text,LogLevel.Information);
            MultiLineAnswer = answer;
        }
    }
}
