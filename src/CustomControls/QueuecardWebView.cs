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
    /// The property declared here, which passes each value on to the WebView's own Source.
    /// </summary>
    public new WebViewSource Source
    {
        get => (WebViewSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    /// <summary>
    /// Interface callers reach the property declared here, as a binding does.
    /// </summary>
    WebViewSource IQueuecardWebView.Source
    {
        get => Source;
        set => Source = value;
    }

    private static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is not QueuecardWebView control)
        {
            return;
        }

        // The WebView's own Source is the one whose page is loaded.
        ((WebView)control).Source = (WebViewSource)newValue;

        // Raised through the dispatcher so handlers run on the UI thread, with the new source as
        // the argument.
        bindable.Dispatcher.Dispatch(() => control.SourceChanged?.Invoke(control, (WebViewSource)newValue));
    }
}
