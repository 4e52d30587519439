// Stands in for Android's system services and settings of Mono.Android: LocationManager, InputMethodManager,
// views with a window token, Settings, and Toast.
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        // Providers switched on in the phone's settings; the device may turn them off or on.
        public HashSet<string> EnabledProviders { get; } = new() { GpsProvider };

        public bool IsProviderEnabled(string provider) => EnabledProviders.Contains(provider);
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        readonly Context context;

        public View(Context context)
        {
            this.context = context;
        }

        // A view is in its activity's window, and carries that window's token.
        public IBinder WindowToken => (context as Android.App.Activity)?.Token;
    }
}

namespace Android.Views.InputMethods
{
    public class InputMethodManager : Java.Lang.Object
    {
        Android.Views.View servedView;

        // Whether the soft keyboard is up for some view.
        public bool IsAcceptingText => servedView != null;

        public bool ShowSoftInput(Android.Views.View view, int flags)
        {
            servedView = view;
            return true;
        }

        public bool HideSoftInputFromWindow(IBinder windowToken, int flags)
        {
            if (servedView == null || windowToken == null || servedView.WindowToken != windowToken)
                return false;
            servedView = null;
            return true;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name) =>
                resolver.SecureSettings.GetValueOrDefault(name);

            public static bool PutString(ContentResolver resolver, string name, string value)
            {
                resolver.SecureSettings[name] = value;
                return true;
            }
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        // The device shows toasts through this; with no listener they go to the console.
        public static event Action<string, ToastLength> Shown;

        readonly string text;
        readonly ToastLength duration;

        Toast(string text, ToastLength duration)
        {
            this.text = text;
            this.duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text, duration);

        public void Show()
        {
            if (Shown != null)
                Shown(text, duration);
            else
                Console.WriteLine($"Toast: {text}");
        }
    }
}

// Namespaces that src imports without using anything from them; one type each, as on Android.
namespace Android.Icu.Text
{
    public abstract class Transliterator : Java.Lang.Object
    {
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
    }
}

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}

namespace Android.Gms.Location
{
    public static class LocationServices
    {
    }
}
