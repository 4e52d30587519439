namespace TalviBex.CustomControls;

/// <summary>
/// The web view that shows a queue card's page.
/// </summary>
public interface IQueuecardWebView
{
    WebViewSource Source { get; set; }
}
