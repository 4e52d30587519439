// Stands in for Android's system services and settings of Mono.Android: LocationManager, InputMethodManager,
// views with a window token, Settings, and Toast.
using Android.Content;
using Android.OS;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        // The GPS is the phone's one location provider, and is switched on in its settings.
        public bool IsProviderEnabled(string provider) => provider == GpsProvider;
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
        // No Android view of this phone takes the focus, so no soft keyboard is up to hide.
        public bool HideSoftInputFromWindow(IBinder windowToken, int flags) => false;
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
        // The device prints each toast shown through this.
        public static event Action<string> Shown;

        readonly string text;

        Toast(string text) => this.text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);

        public void Show() => Shown?.Invoke(text);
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
