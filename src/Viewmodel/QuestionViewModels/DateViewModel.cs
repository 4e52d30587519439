/*
 * Binds a date question to a text field, prefilling it from an earlier answer and checking the
 * text on save before storing it in PetitionAnswers.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class DateViewModel : QuestionsViewModel
{
    private Question dateQuestion;
    private string _questionText;
    private string dateHint = "Date";
    private string date = "";

    public DateViewModel(Question question, List<Answer> answers, PetitionAnswers SurveyAnswers) : base(null)
    {
        dateQuestion = question;
        this.SurveyAnswers = SurveyAnswers;
        QuestionText = GetQuestionText(question);
        PrefillAnswerIfAny();
    }

    public string QuestionText
    {
        get => _questionText;
        set => SetProperty(ref _questionText, value);
    }

    public string DateHint
    {
        get => dateHint;
        set => SetProperty(ref dateHint, value);
    }

    public string Date
    {
        get => date;
        set => SetProperty(ref date, value);
    }

    /// <summary>
    /// Returns false after a toast when a required date is empty, or after an alert when the text
    /// is not a real date. Otherwise the text is stored, and an optional empty date is stored as an
    /// empty answer.
    /// </summary>
    public async Task<bool> ValidateAndSave()
    {
        if (dateQuestion.Required)
        {
            if (Date == null || Date.Length == 0)
            {
                ShowToast( dateQuestion.Title + " is a required field.");
				return false;
            }
        }
        if (Date.Length > 0)
        {
            // The whole text must be the date, a day that exists in its month, and years are
            // limited to 1900 to 2099.
            var dateFormat = @"^(0[1-9]|1[012])[- /.](0[1-9]|[12][0-9]|3[01])[- /.](19|20)[0-9]{2}$";
			// Separators may differ within one text, since the regex accepts a dash, slash, space
			// or dot at each place and all of them are turned into slashes before parsing. For
			// example, 02.30.2020 passes the regex but fails the exact parse because February has
			// no 30th.
			if(!Regex.IsMatch(Date, dateFormat) || !DateTime.TryParseExact(Regex.Replace(Date, "[- .]", "/"), "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
			{
				await Application.Current.MainPage.DisplayAlert("Validation Errors Found", "Date verification failed.", "OK"); 
				return false;
            }
		}
		// The text goes in as both the answer and its display value.
		SurveyAnswers.UpsertAnswer(new QuestionAnswer(dateQuestion.Id, Date, Date));
        return true;
    }

    public void PrefillAnswerIfAny()
    {
        var answer = SurveyAnswers.GetAnswerForQuestion(dateQuestion);
        if (answer != null)
        {
            Logger.CaptureMessage("Prefilling answer for question " + dateQuestion.Text,LogLevel.Information);
            Date = answer;
        }
    }
}
