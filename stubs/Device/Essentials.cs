// Stands in for the Android implementations of MAUI Essentials that the app reaches (preferences, secure storage,
// storage, network, GPS, reverse geocoding, app and device info, display, battery, e-mail) and for the Android
// permission dialogs.
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel.Communication;

namespace Device;

/// <summary>
/// Stands in for MAUI Essentials on Android. It calls each Essentials class's internal static
/// setter through reflection, and patches the permission base class with Harmony. Preferences and
/// secure storage are kept as JSON files under the data folder. Network and Gps are shared
/// instances that the commands switch and move.
/// </summary>
static class Essentials
{
    public static readonly Network Network = new();
    public static readonly Gps Gps = new();

    /// <summary>Plugs the stand-ins in through the internal static setters, as the Android platform code does.</summary>
    public static void Install(string data)
    {
        Plug(typeof(Preferences), "SetDefault", new Prefs(Path.Combine(data, "preferences.json")));
        Plug(typeof(SecureStorage), "SetDefault", new Keystore(data));
        Plug(typeof(FileSystem), "SetCurrent", new Files(data));
        Plug(typeof(Connectivity), "SetCurrent", Network);
        Plug(typeof(Geolocation), "SetDefault", Gps);
        Plug(typeof(Geocoding), "SetCurrent", new Geocoder());
        Plug(typeof(AppInfo), "SetCurrent", new App());
        Plug(typeof(DeviceInfo), "SetCurrent", new Phone());
        Plug(typeof(DeviceDisplay), "SetCurrent", new Display());
        Plug(typeof(Battery), "SetDefault", new Power());
        Plug(typeof(Email), "SetDefault", new Mail());

        var harmony = new Harmony("device.permissions");
        var granted = new HarmonyMethod(typeof(Essentials), nameof(Granted));
        // Every permission check and request returns Granted at once, unlike MAUI, which asks
        // Android and may show the system dialog.
        foreach (var name in new[] { "CheckStatusAsync", "RequestAsync" })
            harmony.Patch(AccessTools.Method(typeof(Permissions.BasePlatformPermission), name), prefix: granted);
    }

    static void Plug(Type type, string setter, object implementation) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [implementation]);

    /// <summary>The user answers every permission dialog with Allow.</summary>
    static bool Granted(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PermissionStatus.Granted);
        return false;
    }

    /// <summary>Shared preferences, kept in the phone's storage.</summary>
    class Prefs(string file) : IPreferences
    {
        readonly Dictionary<string, JsonElement> values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new();

        static string Key(string key, string shared) => shared == null ? key : shared + "/" + key;

        void Save() => File.WriteAllText(file, JsonSerializer.Serialize(values));

        public bool ContainsKey(string key, string sharedName = null)
        {
            lock (values) return values.ContainsKey(Key(key, sharedName));
        }

        public void Remove(string key, string sharedName = null)
        {
            lock (values) { values.Remove(Key(key, sharedName)); Save(); }
        }

        public void Clear(string sharedName = null)
        {
            lock (values)
            {
                foreach (var key in values.Keys.Where(k => sharedName == null ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                    values.Remove(key);
                Save();
            }
        }

        public void Set<T>(string key, T value, string sharedName = null)
        {
            if (value == null) Remove(key, sharedName); // as Android's editor does for a null value
            else lock (values) { values[Key(key, sharedName)] = JsonSerializer.SerializeToElement(value); Save(); }
        }

        public T Get<T>(string key, T defaultValue, string sharedName = null)
        {
            lock (values) return values.TryGetValue(Key(key, sharedName), out var value) ? value.Deserialize<T>() : defaultValue;
        }
    }

    /// <summary>Secure storage: each value encrypted (AES-GCM) under a key that the phone's keystore holds, in a file
    /// apart from the plain preferences. The app only writes and removes values.</summary>
    class Keystore(string data) : ISecureStorage
    {
        readonly string file = Path.Combine(data, "secure-storage.json");
        readonly byte[] key = KeyOf(Path.Combine(data, "keystore.key"));

        static byte[] KeyOf(string path)
        {
            if (!File.Exists(path)) File.WriteAllBytes(path, RandomNumberGenerator.GetBytes(32));
            return File.ReadAllBytes(path);
        }

        Dictionary<string, string> Read() =>
            File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();

        public Task SetAsync(string name, string value)
        {
            var plain = System.Text.Encoding.UTF8.GetBytes(value);
            var nonce = RandomNumberGenerator.GetBytes(12);
            var tag = new byte[16];
            var cipher = new byte[plain.Length];
            using (var aes = new AesGcm(key, 16)) aes.Encrypt(nonce, plain, cipher, tag);
            var values = Read();
            values[name] = Convert.ToBase64String([.. nonce, .. tag, .. cipher]);
            File.WriteAllText(file, JsonSerializer.Serialize(values));
            return Task.CompletedTask;
        }

        public bool Remove(string name)
        {
            var values = Read();
            if (!values.Remove(name)) return false;
            File.WriteAllText(file, JsonSerializer.Serialize(values));
            return true;
        }

        /// <summary>
        /// Throws here, unlike MAUI, which returns the stored value or null.
        /// </summary>
        public Task<string> GetAsync(string name) => throw new NotSupportedException();
        /// <summary>
        /// Throws here, unlike MAUI, which deletes every stored value.
        /// </summary>
        public void RemoveAll() => throw new NotSupportedException();
    }

    /// <summary>App data and cache folders in the phone's storage; the app package holds src's Resources/Raw.</summary>
    class Files(string data) : IFileSystem
    {
        static readonly string Raw = Path.Combine(AppContext.BaseDirectory, "Raw");
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(data, "cache")).FullName;
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(data, "files")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(Raw, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(Raw, filename)));
    }

    /// <summary>The app's package as Android's package manager has it.</summary>
    class App : IAppInfo
    {
        static Android.Content.Context Context => Android.App.Application.Context;
        static Android.Content.PM.PackageInfo Package => Context.PackageManager.GetPackageInfo(Context.PackageName, 0);
        public string PackageName => Context.PackageName;
        public string Name => "TalviBex";
        public string VersionString => Package.VersionName;
        public Version Version => Version.Parse(VersionString);
        public string BuildString => Package.VersionCode.ToString();
        /// <summary>
        /// Always Light here, unlike MAUI, which follows the system's night mode.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        /// <summary>
        /// Only prints a line, where MAUI opens Android's settings screen for the app.
        /// </summary>
        public void ShowSettingsUI() => Screen.Print("[settings] app settings opened");
    }

    class Phone : IDeviceInfo
    {
        public string Model => "Pixel 7";
        public string Manufacturer => "Google";
        public string Name => "Canvasser phone";
        public string VersionString => "14";
        public Version Version => new(14, 0);
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Physical;
    }

    class Display : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60);
        /// <summary>
        /// Handlers are dropped, so this event never fires; MAUI raises it when the display
        /// changes.
        /// </summary>
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    class Power : IBattery
    {
        public double ChargeLevel => 0.8;
        public BatteryState State => BatteryState.Discharging;
        public BatteryPowerSource PowerSource => BatteryPowerSource.Battery;
        public EnergySaverStatus EnergySaverStatus => EnergySaverStatus.Off;
        /// <summary>
        /// Fixed readings, and dropped handlers, so neither event fires as MAUI's do on battery
        /// changes.
        /// </summary>
        public event EventHandler<BatteryInfoChangedEventArgs> BatteryInfoChanged { add { } remove { } }
        public event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged { add { } remove { } }
    }

    class Mail : IEmail
    {
        public bool IsComposeSupported => true;

        /// <summary>
        /// Prints the message instead of opening a mail app, and IsComposeSupported is always true.
        /// </summary>
        public Task ComposeAsync(EmailMessage message)
        {
            Screen.Print($"[email] to: {string.Join(", ", message.To ?? [])} subject: {message.Subject}");
            Screen.Print($"[email] body: {message.Body}");
            foreach (var file in message.Attachments ?? [])
                Screen.Print($"[email] attachment: {file.FileName} ({new FileInfo(file.FullPath).Length} bytes)");
            return Task.CompletedTask;
        }
    }

    /// <summary>Reverse geocoding from the device's own small table of addresses (places.json): the nearest one.</summary>
    class Geocoder : IGeocoding
    {
        static readonly List<Placemark> Places = JsonSerializer.Deserialize<List<Placemark>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "places.json")));

        public Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude)
        {
            var here = new Location(latitude, longitude);
            // Gives at most one placemark, the nearest in the table, where MAUI asks Android's
            // Geocoder.
            return Task.FromResult(Places.OrderBy(p => here.CalculateDistance(p.Location, DistanceUnits.Kilometers)).Take(1));
        }

        public Task<IEnumerable<Location>> GetLocationsAsync(string address) =>
            Task.FromResult(Places.Where(p => address.Contains(p.Thoroughfare, StringComparison.OrdinalIgnoreCase)).Select(p => p.Location));
    }
}

/// <summary>The network: switched with `net on|off`.</summary>
class Network : IConnectivity
{
    public bool On = true;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => On ? [ConnectionProfile.WiFi] : [];
    public NetworkAccess NetworkAccess => On ? NetworkAccess.Internet : NetworkAccess.None;
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Switch(bool on)
    {
        if (On == on) return;
        On = on;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }
}

/// <summary>The GPS: its position is set with `gps LAT LON`. The app asks for the position and never listens for changes.</summary>
class Gps : IGeolocation
{
    public Location Position;
    public Gps() => Move(40.10012, -74.85710);
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed { add { } remove { } }

    public void Move(double latitude, double longitude) => Position = new Location(latitude, longitude) { Timestamp = DateTimeOffset.Now, Accuracy = 10 };

    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Position);
    /// <summary>
    /// The request's accuracy and timeout and the cancel token are ignored; the set position comes
    /// back at once.
    /// </summary>
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Position);
    /// <summary>
    /// Throws here, unlike MAUI, which starts location updates.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => throw new NotSupportedException();
    public void StopListeningForeground() { }
}
