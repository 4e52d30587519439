/*
 * Displays a question's HTML answer in a web view. When the HTML contains a
 * <LIVE_LINK>…</LIVE_LINK> pair, only the text between the tags is published, as a URL string;
 * otherwise the whole HTML is wrapped in an HtmlWebViewSource. HtmlSource is typed object so it
 * can carry either form.
 */
using TalviBex.Model;
using Logger = TalviBex.Utils.Logger;

namespace TalviBex.Viewmodel.QuestionViewModels;

public class QueuecardViewModel: QuestionsViewModel
{
    Question queuecardQuestion;
    Answer html;
    private object htmlSource;

    public QueuecardViewModel(Question question, Answer html, PetitionAnswers SurveyAnswers) : base(null)
    {
        queuecardQuestion = question;
        this.SurveyAnswers = SurveyAnswers;
        this.html = html;
        Logger.CaptureMessage("Rendering HTML : "+html.Value, Microsoft.Extensions.Logging.LogLevel.Information);
        LoadWebview();
    }

    public void LoadWebview()
    {
        if (html.Value.Contains("<LIVE_LINK>") && html.Value.Contains("</LIVE_LINK>"))
        {
            Logger.CaptureMessage("Opening live link URL", Microsoft.Extensions.Logging.LogLevel.Information);
            int startIndex = html.Value.IndexOf("<LIVE_LINK>");
            int lastIndex = html.Value.IndexOf("</LIVE_LINK>");
            string liveLink = html.Value.Replace("<LIVE_LINK>", "");
            // The value 11 is the length of "<LIVE_LINK>". For "<LIVE_LINK>abc</LIVE_LINK>", the
            // start moves from 0 to 11 and the closing tag sits at 14, so Substring(11, 3) yields
            // "abc".
            startIndex = startIndex + 11;
            liveLink = html.Value.Substring(startIndex, lastIndex - startIndex);
            HtmlSource = liveLink;
        }
        else
        {
            HtmlSource = new HtmlWebViewSource(){Html = html.Value};
        }
    }

    public object HtmlSource
    {
        get => htmlSource;
        set => SetProperty(ref htmlSource, value);
    }
}
