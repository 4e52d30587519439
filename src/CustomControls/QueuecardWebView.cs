using TalviBex.CustomControls;

namespace TalviBex.CustomControls;

public class QueuecardWebView : WebView, IQueuecardWebView
{
    public event EventHandler<WebViewSource> SourceChanged;

    /// <summary>
    /// Defaults to an about:blank page; TwoWay lets a change made by the control flow back to the
    /// bound value.
    /// </summary>
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(QueuecardWebView),
        new UrlWebViewSource { Url = "about:blank" }, BindingMode.TwoWay, propertyChanged: OnSourceChanged);

    /// <summary>
    /// Interface callers reach the WebView's own Source, not the property declared here.
    /// </summary>
    WebViewSource IQueuecardWebView.Source
    {
        get => base.Source;
        set => base.Source = value;
    }

    private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not QueuecardWebView control)
        {
            return;
        }

        // Raised through the dispatcher so handlers run on the UI thread, with the new source as
        // the argument.
        bindable.Dispatcher.Dispatch(() => control.SourceChanged?.Invoke(control, (WebViewSource)newValue));
    }
}
