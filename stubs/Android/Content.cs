// Stands in for Android.Content and Android.Content.PM of Mono.Android: Context with its services, intents,
// the content resolver that holds the secure settings, and the package manager.
using System.Reflection;
using System.Security.Cryptography;
using Android.Content.PM;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string InputMethodService = "input_method";

        // One process, one set of system services, shared by the application and its activities.
        static readonly Dictionary<string, Java.Lang.Object> services = new()
        {
            [LocationService] = new Android.Locations.LocationManager(),
            [InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
        };
        static readonly ContentResolver contentResolver = new();
        static PackageManager packageManager;

        public Java.Lang.Object GetSystemService(string name) => services.GetValueOrDefault(name);

        public ContentResolver ContentResolver => contentResolver;

        // The package is the assembly of the running application class.
        public string PackageName => Android.App.Application.Context.GetType().Assembly.GetName().Name.ToLowerInvariant();

        public PackageManager PackageManager =>
            packageManager ??= new PackageManager(PackageName, Android.App.Application.Context.GetType().Assembly);

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var dir = Path.Combine(Android.App.Application.FilesRoot, "files", type ?? "");
            Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }

        public void StartActivity(Intent intent) => Android.App.Application.RaiseActivityStarted(intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }

    public class ActivityNotFoundException : Exception
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
        // Settings.Secure's table; the Android id is a random 64-bit number in hex, made once per device.
        internal readonly Dictionary<string, string> SecureSettings = new()
        {
            [Android.Provider.Settings.Secure.AndroidId] = RandomNumberGenerator.GetHexString(16, lowercase: true),
        };
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        readonly PackageInfo info;

        // The version name is the assembly version's first three parts, the version code its fourth (1 when unset).
        internal PackageManager(string packageName, Assembly assembly)
        {
            var version = assembly.GetName().Version ?? new Version(1, 0, 0, 0);
            info = new PackageInfo
            {
                PackageName = packageName,
                VersionName = version.ToString(3),
                VersionCode = version.Revision > 0 ? version.Revision : 1,
            };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            if (packageName != info.PackageName)
                throw new KeyNotFoundException(packageName); // the phone holds no other package
            return info;
        }
    }
}
