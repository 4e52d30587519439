using TalviBex.Model;
using TalviBex.Resources.Strings;
using TalviBex.View;
using TalviBex.Data.Local.DatabaseControllers;
using TalviBex.Utils;
using TalviBex.Viewmodel;
using TalviBex.Data.Remote;
using System.Diagnostics.CodeAnalysis;
using Syncfusion.Licensing;
using System.Runtime.CompilerServices;
using TalviBex.Data.Local;

namespace TalviBex;

public partial class App : Microsoft.Maui.Controls.Application
{
    private static UserDatabaseController userDatabase;
    private static ApiRequestDatabaseController apiRequestDatabase;
    private static WalklistDatabaseController walklistDatabase;
    private static KnockStatusDatabaseController knockstatusDatabase;

    public static NavigationPage NavPage { get; set; } = null!;
    private static readonly Dictionary<string, DateTime> _lastRefreshWalklist = new();
    public static DateTime? GetLastRefreshedWalklist(string location = "")
    {
        _lastRefreshWalklist.TryGetValue(location, out var value);
        return value != DateTime.MinValue ? value : null;
    }

    public static void SetLastRefreshedWalklist(DateTime dt, string location = "")
    {
        _lastRefreshWalklist[location] = dt;
    }

    public App()
    {
        #if !DEBUG
            Utils.Logger.CaptureMessage($"{AppInfo.Name} v{AppInfo.VersionString} started.");
        #endif

        Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(Constants.API_KEYS.Syncfusion);

        InitializeComponent();
        
        MonitorNetworkConnectivity();

        NavPage = new NavigationPage(new LoginPage(new LoginViewModel()))
        {
            BarBackgroundColor = Constants.Colors.AppThemeColor,
            BarTextColor = Colors.White
        };
        MainPage = NavPage;
    }

    /**
    * Monitor and report  App network connectivity.
    */
    public void MonitorNetworkConnectivity()
    {
        Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
    }

    private void Connectivity_ConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
    {
        var access = e.NetworkAccess;
        var profiles = e.ConnectionProfiles;

        if (access == NetworkAccess.Internet)
        {
            Logger.CaptureMessage("Local and internet access");
            var currentPage = Current?.MainPage?.Navigation.NavigationStack.LastOrDefault();
            if (currentPage?.BindingContext is DiagnosticsViewModel diagnosticsViewModel)
            {
                diagnosticsViewModel.RunRequestRunner(); // Internet connection available, attempt the next round of requests in the queue.
            }else {
                new GrassrootsRestClient().RequestRunner().ConfigureAwait(false);
            }
        }
        else if (access == NetworkAccess.ConstrainedInternet)
        {
            Logger.CaptureMessage("Limited internet access");
        }
        else if (access == NetworkAccess.Local)
        {
            Logger.CaptureMessage("Local network access only");
        }
        else if (access == NetworkAccess.None)
        {
            Logger.CaptureMessage("No connectivity is available");
        }
        else if (access == NetworkAccess.Unknown)
        {
            Logger.CaptureMessage("Unable to determine internet connectivity");
        }
    }

    public static UserDatabaseController UserDatabase
    {
        get
        {
            if (userDatabase == null)
                userDatabase = new UserDatabaseController();
            return userDatabase;
        }
    }

    public static WalklistDatabaseController WalklistDatabase
    {
        get
        {
            if (walklistDatabase == null)
                walklistDatabase = new WalklistDatabaseController();
            return walklistDatabase;
        }
    }

    public static ApiRequestDatabaseController ApiRequestDatabase
    {
        get
        {
            if (apiRequestDatabase == null)
                apiRequestDatabase = new ApiRequestDatabaseController();
            return apiRequestDatabase;
        }
    }

    public static KnockStatusDatabaseController KnockstatusDatabase
    {
        get
        {
            if (knockstatusDatabase == null)
                knockstatusDatabase = new KnockStatusDatabaseController();
            return knockstatusDatabase;
        }
    }
}
