// Stands in for MAUI's Android platform layer: the main-thread dispatcher, the window and page handlers
// (which do nothing but let navigation finish), the MauiContext, and the native alert, action sheet and prompt dialogs.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Device;

/// <summary>The main thread: work runs inline under one lock; Pending counts work in progress.</summary>
class DeviceDispatcher : IDispatcher, IDispatcherProvider
{
    public static readonly object Lock = new();
    public static int Pending;

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        Interlocked.Increment(ref Pending);
        try { lock (Lock) action(); }
        catch (Exception e) { Screen.Error(e); }
        finally { Interlocked.Decrement(ref Pending); }
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Timer timer = null;
        timer = new Timer(_ => { timer.Dispose(); Dispatch(action); }, null, delay, Timeout.InfiniteTimeSpan);
        return true;
    }

    public IDispatcherTimer CreateTimer() => new DeviceTimer(this);

    public IDispatcher GetForCurrentThread() => this;

    /// <summary>The phone's clock for its timers: real time plus what `wait` let pass.</summary>
    static TimeSpan skipped;
    static DateTime Now => DateTime.UtcNow + skipped;
    static readonly List<DeviceTimer> timers = new();

    /// <summary>`wait`: the clock moves on at once, and the timers due meanwhile tick in turn.</summary>
    public static void Pass(TimeSpan span)
    {
        lock (timers) skipped += span;
        while (true)
        {
            DeviceTimer next;
            lock (timers) next = timers.Where(t => t.Due <= Now).MinBy(t => t.Due);
            if (next == null) return;
            next.Fire();
        }
    }

    class DeviceTimer(DeviceDispatcher dispatcher) : IDispatcherTimer
    {
        Timer timer;
        public DateTime Due;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            lock (timers)
            {
                Stop();
                Due = Now + Interval;
                timer = new Timer(_ => Fire(), null, Interval, Timeout.InfiniteTimeSpan);
                timers.Add(this);
            }
        }

        /// <summary>Ticks when due (by the real timer or by `wait`), then sets the real timer for the next tick.</summary>
        public void Fire()
        {
            lock (timers)
            {
                if (timer == null) return;
                if (Due > Now)
                {
                    timer.Change(Due - Now, Timeout.InfiniteTimeSpan); // woken early
                    return;
                }
                if (!IsRepeating) Stop();
                else
                {
                    Due += Interval;
                    timer.Change(Due > Now ? Due - Now : TimeSpan.Zero, Timeout.InfiniteTimeSpan);
                }
            }
            dispatcher.Dispatch(() => Tick?.Invoke(this, EventArgs.Empty));
        }

        public void Stop()
        {
            lock (timers)
            {
                timer?.Dispose();
                timer = null;
                timers.Remove(this);
            }
        }
    }
}

/// <summary>The MauiContext of the window: the app's services, plus the dialogs that Android would draw.</summary>
class DeviceContext(IServiceProvider app) : IMauiContext, IServiceProvider, IKeyedServiceProvider
{
    public IServiceProvider Services => this;
    public IMauiHandlersFactory Handlers => app.GetRequiredService<IMauiHandlersFactory>();

    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)Dialogs.Alert,
        "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)Dialogs.Sheet,
        "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)Dialogs.Prompt,
        _ => (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
    };

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");
}

/// <summary>Handler of the window and of every page: no native view, but navigation finishes as on a phone.</summary>
class DeviceHandler : IViewHandler, IWindowHandler
{
    public static IMauiContext Context;

    public object PlatformView => null;
    public IView VirtualView => Element as IView;
    IElement IElementHandler.VirtualView => Element;
    IWindow IWindowHandler.VirtualView => Element as IWindow;
    IElement Element;
    public IMauiContext MauiContext { get; private set; }
    public bool HasContainer { get; set; }
    public object ContainerView => null;

    /// <summary>Gives a window or page this handler, as the platform gives each shown page its native view.</summary>
    public static void Attach(IElement element)
    {
        if (element == null || element.Handler != null) return;
        var handler = new DeviceHandler();
        handler.SetMauiContext(Context);
        element.Handler = handler;
        if (element is IWindow window) Attach(window.Content);
    }

    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;

    public void SetVirtualView(IElement view) => Element = view;

    public void UpdateValue(string property) { }

    public void Invoke(string command, object args = null)
    {
        if (command == nameof(IStackNavigation.RequestNavigation) && args is NavigationRequest request)
        {
            foreach (var page in request.NavigationStack) Attach(page);
            ((IStackNavigation)VirtualView).NavigationFinished(request.NavigationStack);
        }
    }

    public void DisconnectHandler() { }

    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;

    public void PlatformArrange(Rect frame) { }
}

/// <summary>Open alerts and action sheets, newest last, until the user answers them.</summary>
static class Dialogs
{
    public record Dialog(string Kind, string Title, string Message, string[] Buttons, Action<string> Answer)
    {
        public override string ToString() =>
            $"[{Kind}] {string.Join(": ", new[] { Title, Message }.Where(t => !string.IsNullOrEmpty(t)))} [{string.Join(" | ", Buttons)}]";
    }

    public static readonly List<Dialog> Open = new();

    static Task<T> Show<T>(string kind, string title, string message, IEnumerable<string> buttons, TaskCompletionSource<T> result, Func<string, T> answer)
    {
        Dialog dialog = null;
        dialog = new Dialog(kind, title, message, buttons.Where(b => !string.IsNullOrEmpty(b)).ToArray(), text =>
        {
            lock (Open) Open.Remove(dialog);
            result.TrySetResult(answer(text));
        });
        lock (Open) Open.Add(dialog);
        Screen.Print(dialog.ToString());
        return result.Task;
    }

    public static Task<bool> Alert(Page page, AlertArguments a) =>
        Show("alert", a.Title, a.Message, [a.Accept, a.Cancel], a.Result, text => a.Accept != null && text == a.Accept);

    public static Task<string> Sheet(Page page, ActionSheetArguments a) =>
        Show("sheet", a.Title, null, (a.Buttons ?? []).Append(a.Destruction).Append(a.Cancel), a.Result, text => text);

    public static Task<string> Prompt(Page page, PromptArguments a) =>
        Show("prompt", a.Title, a.Message, [a.Accept, a.Cancel], a.Result, text => text == a.Cancel ? null : text);

    static Dialog Newest()
    {
        lock (Open) return Open.LastOrDefault();
    }

    /// <summary>Answers the newest dialog: a button of an alert or sheet, or the text typed into a prompt.</summary>
    public static string Answer(string text)
    {
        var dialog = Newest();
        if (dialog == null) return "no dialog open";
        if (dialog.Kind != "prompt")
        {
            var button = dialog.Buttons.FirstOrDefault(b => b == text)
                ?? dialog.Buttons.FirstOrDefault(b => b.Contains(text, StringComparison.OrdinalIgnoreCase));
            if (button == null) return $"no button: {text}";
            text = button;
        }
        dialog.Answer(text);
        return null;
    }

    /// <summary>The back key: dismisses the newest dialog, which then gives null (false for an alert), as on Android.</summary>
    public static bool Cancel()
    {
        var dialog = Newest();
        dialog?.Answer(null);
        return dialog != null;
    }
}

/// <summary>Android's sizes for named font sizes (FontSize="Medium" in XAML).</summary>
class FontSizes : IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
        NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24,
        _ => 14,
    };
}
