// Stands in for Android.App of Mono.Android: the process's Application (the app context), Activity, and the
// [Application]/[Activity] attributes.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Application : Context
    {
        static Application current;

        // Root of the app's files on this device; the device program may point it elsewhere before the app starts.
        public static string FilesRoot = Path.Combine(Path.GetTempPath(), "android-files");

        // A notice for each intent the app starts.
        public static event Action<Intent> ActivityStarted;

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
            current = this;
        }

        public static Context Context => current;

        public virtual void OnCreate()
        {
        }

        internal static void RaiseActivityStarted(Intent intent) => ActivityStarted?.Invoke(intent);
    }

    public class Activity : Context
    {
        internal readonly Binder Token = new();

        // The focused view of this activity's window: none, since the device's fields are MAUI views, not Android's.
        public Android.Views.View CurrentFocus => null;

        // What Android does to start the activity.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }
}
