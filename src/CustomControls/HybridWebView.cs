namespace TalviBex.CustomControls;

/// <summary>
///     Class to indicate a WebView to show HTML data
/// </summary>
public class HybridWebView : WebView
{
    public static readonly BindableProperty HeaderProperty =
        BindableProperty.Create(nameof(Header), typeof(string), typeof(HybridWebView), null);

    private Action<string> action;

    /// <summary>
    ///     Called when the Loading of HTML data starts
    /// </summary>
    public event EventHandler<WebNavigatedEventArgs> LoadingStart;

    /// <summary>
    ///     Called when the Loading of HTML data finishes
    /// </summary>
    public event EventHandler<WebNavigatedEventArgs> LoadingFinished;

    /// <summary>
    ///     Header text associated with the web view
    /// </summary>
    public string Header
    {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }


    /// <summary>
    /// Raises LoadingFinished with null arguments, so handlers must not read the event args.
    /// </summary>
    public void InvokeCompleted()
    {
        LoadingFinished?.Invoke(this, null);
        // The LoadingFinished handlers are subscribed to Navigated once, however many loads call
        // this, so they also run once on each later navigation.
        Navigated -= LoadingFinished;
        Navigated += LoadingFinished;
    }

    public void InvokeStarted()
    {
        // Handlers receive null event args.
        LoadingStart?.Invoke(this, null);
    }

    /// <summary>
    ///     Assigns Action to invoque for the Class view
    /// </summary>
    /// <param name="callback"></param>
    public void RegisterAction(Action<string> callback)
    {
        action = callback;
    }

    /// <summary>
    ///     Sets the action to null
    /// </summary>
    public void Cleanup()
    {
        action = null;
    }

    /// <summary>
    /// Messages are dropped while no callback is registered, after Cleanup, or when the data is
    /// null.
    /// </summary>
    public void InvokeAction(string data)
    {
        if (action == null || data == null)
        {
            return;
        }

        action.Invoke(data);
    }
}
