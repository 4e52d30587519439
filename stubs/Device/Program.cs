// Stands in for the Android phone: plugs in the phone's services, starts the app as Android does (MainApplication, then
// MainActivity), then reads one command a line from standard input and prints the screen after each, followed by ">".
using System.Diagnostics;
using System.Globalization;
using Android.Runtime;
using Microsoft.Maui.Dispatching;
using TalviBex.Model;

namespace Device;

static class Program
{
    static void Main(string[] args)
    {
        var server = "http://127.0.0.1:5080/api";
        var data = "device-data";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") server = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
        }
        data = Directory.CreateDirectory(data).FullName;

        // The screen is standard output; what the app writes to the console goes to the phone's log file.
        Screen.Init(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        var log = TextWriter.Synchronized(new StreamWriter(Path.Combine(data, "console.log"), true) { AutoFlush = true });
        Console.SetOut(log);
        Console.SetError(log);
        AppDomain.CurrentDomain.UnhandledException += (_, e) => Screen.Print($"[crash] {e.ExceptionObject}");
        DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

        Constants.BaseServerUrls.Insert(0, new ApiUrlConfiguration(server, true));
        Android.App.Application.FilesRoot = Path.Combine(data, "external");
        Android.App.Application.ActivityStarted += intent => Screen.Print($"[activity] {intent.Action}");
        Android.Widget.Toast.Shown += text => Screen.Print($"[toast] {text}");
        Essentials.Install(data);
        DispatcherProvider.SetCurrent(new DeviceDispatcher());
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new FontSizes());

        lock (DeviceDispatcher.Lock)
        {
            var application = new TalviBex.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            DeviceHandler.Context = new DeviceContext(application.Services);
            Application.Current.ModalPushing += (_, e) => DeviceHandler.Attach(e.Modal);
            var activity = new TalviBex.MainActivity();
            // The activity gets a null bundle, as Android gives on a fresh launch, so the restore
            // path after the process is killed never runs here.
            activity.PerformCreate(null);
            var window = (Window)activity.Window;
            window.FlowDirection = FlowDirection.LeftToRight;
            DeviceHandler.Attach(window);
            ((IWindow)window).Created();
            ((IWindow)window).Resumed();
            ((IWindow)window).Activated();
        }
        Settle();

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = (space < 0 ? line : line[..space]).ToLowerInvariant();
            var rest = space < 0 ? "" : line[(space + 1)..].Trim();
            if (verb == "quit") break;
            string problem;
            try
            {
                lock (DeviceDispatcher.Lock) problem = Run(verb, rest);
            }
            catch (Exception e)
            {
                Screen.Error(e);
                problem = null;
            }
            if (problem != null) Screen.Print(problem);
            Settle();
        }
        Environment.Exit(0);
    }

    static string Run(string verb, string rest)
    {
        if (Dialogs.Open.Count > 0 && verb is "tap" or "type" or "enter" or "pick" or "check" or "draw" or "refresh")
            return "a dialog is open: answer it or press back";
        switch (verb)
        {
            case "tap": return Screen.Tap(rest);
            case "type": return Screen.Type(rest);
            case "enter": return Screen.Enter(rest);
            case "check": return Screen.Check(rest);
            case "pick": return Screen.Pick(rest);
            case "draw": return Screen.Draw(rest);
            case "answer": return Dialogs.Answer(rest);
            case "back": Screen.Back(); return null;
            case "refresh": return Screen.Refresh();
            case "screen": case "": return null;
            case "net":
                Essentials.Network.Switch(rest == "on");
                return null;
            case "gps":
                var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length != 2 || !double.TryParse(parts[0], CultureInfo.InvariantCulture, out var latitude)
                    || !double.TryParse(parts[1], CultureInfo.InvariantCulture, out var longitude))
                    return "usage: gps LAT LON";
                Essentials.Gps.Move(latitude, longitude);
                return null;
            case "wait":
                Monitor.Exit(DeviceDispatcher.Lock);
                try
                {
                    // The phone's timers see the whole span pass at once; real time passes for at most a second.
                    var span = TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture));
                    DeviceDispatcher.Pass(span);
                    Thread.Sleep(span < TimeSpan.FromSeconds(1) ? span : TimeSpan.FromSeconds(1));
                }
                finally { Monitor.Enter(DeviceDispatcher.Lock); }
                return null;
            default: return $"unknown command: {verb}";
        }
    }

    /// <summary>Waits until the app is idle (no main-thread work, no request in flight, the screen unchanged for half a
    /// second; at most 15 s), then prints the screen and the prompt.</summary>
    static void Settle()
    {
        var clock = Stopwatch.StartNew();
        string last = null;
        var since = TimeSpan.Zero;
        while (clock.Elapsed < TimeSpan.FromSeconds(15))
        {
            Thread.Sleep(100);
            string now;
            try
            {
                lock (DeviceDispatcher.Lock) now = Screen.Render();
            }
            catch (Exception e)
            {
                now = $"[error] screen: {e.GetBaseException().Message}"; // e.g. a list changed by another thread; look again
            }
            if (now != last || DeviceDispatcher.Pending > 0 || HttpWatch.InFlight > 0)
            {
                last = now;
                since = clock.Elapsed;
            }
            else if (clock.Elapsed - since >= TimeSpan.FromSeconds(0.5))
                break;
        }
        Screen.Print((last ?? "").TrimEnd('\n'));
        Screen.Print(">");
    }

    /// <summary>Counts the app's HTTP requests in flight, from the diagnostics that HttpClient writes.</summary>
    class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int InFlight;

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, name => name is "System.Net.Http.Request" or "System.Net.Http.Response");
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref InFlight);
            else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref InFlight);
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
