/*
 * Backs the login screen by binding username, password, the chosen server, the app version and
 * logo flags, and by running the login sequence when LoginCommand fires. That sequence validates
 * the credentials locally, handles the location and tracking permission prompts, asks
 * GrassrootsRestClient for an OAuth token, and stores the token and device identifier on the
 * client. It then loads the petition, applies its logo and theme colour, saves its knock statuses
 * and navigates to a page chosen by the petition. The _inside_login flag and IsBusy are set at the
 * start of a run and cleared on each exit after that.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TalviBex;
using TalviBex.Model;
using TalviBex.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;

namespace TalviBex.Viewmodel;

public class LoginViewModel : CoreViewModel
{
    private string username = "";
    private string password = "";
    private List<ApiUrlConfiguration> serverUrls;
    private string version  = "";

    private ApiUrlConfiguration selectedServerUrl;

    public INavigation Navigation;
    private bool isNotBusy = true;
    private bool _inside_login = false;
    private string _logoEnabled = "true";
    private string _customLogoEnabled = "false";
    private string _customLogoUrl = "";

    public LoginViewModel()
    {
        Version = DeviceHelper.GetAppVersionInfo();
        
        ServerUrls = Constants.BaseServerUrls;
        // Defaults the picker to the first configured server, so Constants.BaseServerUrls must
        // hold at least one entry or the constructor throws.
        SelectedServerUrl = ServerUrls[0];
        
        LoginCommand = new Command(async () => await onLoginClicked());
    }

    public string Username
    {
        get => username;
        set => SetProperty(ref username, value);
    }

    public string Password
    {
        get => password;
        set => SetProperty(ref password, value);
    }

    public ApiUrlConfiguration SelectedServerUrl
    {
        get => selectedServerUrl;
        set => SetProperty(ref selectedServerUrl, value);
    }

    public List<ApiUrlConfiguration> ServerUrls
    {
        get => serverUrls;
        set => SetProperty(ref serverUrls, value);
    }

    public string Version
    {
        get => version;
        set => SetProperty(ref version, value);
    }

    public string AppName
    {
        get => Constants.AppName;
    }

    public Command LoginCommand { get; }

    /// <summary>
    /// Returns at once while a run is in progress. It awaits each permission step and each
    /// navigation, but token, petition and walk-list fetches are waited on synchronously through
    /// the Task.Run helpers below.
    /// </summary>
    private async Task onLoginClicked()
    {
        // Login button pressed multiple times without completion of login activity causes multiple unintended navigations
        if (_inside_login)
        {
            return;
        }

        _inside_login = true;
        IsBusy = true;
        Logger.CaptureMessage("Login Button Clicked", LogLevel.Information);

        // The server selection is stored globally before any of the client calls below are made.
        Constants.CurrentUrlConfiguration = SelectedServerUrl;
        
        
        User user = new User(Username, Password);

        if (!user.IsValid())
        {
            IsBusy = false;
            _inside_login = false;
            await displayAlert("Login error", "Please enter a valid username/password");
            return;
        }

        try
        {
            IPermissionManager permissionManager = ServiceProvider.Current.GetRequiredService<IPermissionManager>();

            // When tracking was denied before, choosing Open Settings ends this login attempt,
            // while Continue goes on to the location check.
            if (permissionManager.HasDeniedPermissionToTrack)
            {
                if (await Application.Current.MainPage.DisplayAlert("Enable location tracking?",
                        "Would you like to enable location tracking via the settings?",
                        "Open Settings", "Continue"))
                {
                    IsBusy = false;
                    permissionManager.OpenAppSettingsForLocationTracking();
                    _inside_login = false;
                    return;
                }
            }

            // Any status other than Granted stops the login. Only Denied also opens the GPS
            // settings; other statuses show just the alert.
            PermissionStatus locationStatus = await GrassrootsRestClient.CheckAndRequestLocationPermission();
            if (locationStatus != PermissionStatus.Granted)
            {
                IsBusy = false;
                if (locationStatus == PermissionStatus.Denied)
                {
                    await displayAlert("Login error", "Location services needs to be turned on.");
                    permissionManager.OpenGpsSettings();
                }
                else
                {
                    await displayAlert("Login error", "Location services permission is required.");
                }
                    
                _inside_login = false;
                return;
            }
            
            // The result is used only after a successful login, to decide whether GPS tracking
            // starts.
            var trackingStarted = await permissionManager.RequestTrackingPermission();
            
            Logger.CaptureMessage("Logging in to server to get OAuth token", LogLevel.Information);
            // A null response counts as a failed login and leads to the toast in the else branch.
            OAuthResponse authResponse = GetOauthToken();
            if (authResponse != null)
            {
                // The token and the device identifier are set on the client before the report list
                // and petition are fetched.
                SetGlobalProperty("username", Username);
                Logger.CaptureMessage("Login successful. Setting authentication headers for future requests", LogLevel.Information);
                GrassrootsRestClient.Authorization = authResponse.accessToken;
                GrassrootsRestClient.Imei = TalviBex.Utils.DeviceHelper.GetDeviceIndentifier();

                if (trackingStarted)
                {
                    GrassrootsRestClient.StartGpsTracking();
                }

                await GrassrootsRestClient.GetListOfAvailableReports();
                
                LoginEvent();
                Logger.CaptureMessage("IMEI: " + DeviceHelper.GetDeviceIndentifier(), LogLevel.Information);

                Logger.CaptureMessage("Running Get Petition API call", LogLevel.Information);

                Petition petition;
                try
                {
                    petition = GetPetition();
                    // Find returns the first match, so only the first Date question bound to
                    // $DATE_OF_BIRTH gets Order 0.
                    if(petition != null && petition.Questions.Find(x => x.Type == "Date" && x.Variable == "$DATE_OF_BIRTH")!=null){
                        petition.Questions.Find(x=>x.Type == "Date" && x.Variable == "$DATE_OF_BIRTH").Order=0;
                    }
                }
                catch (Exception er)
                {
                    // Exceptions from the petition fetch get a script-configuration message, which
                    // is kept apart from the network message used for a null petition. The finally
                    // block still clears IsBusy after these returns.
                    _inside_login = false;
                    Logger.CaptureException(er,"Script configuration error. Unable to load script data");
                    ShowToast("Script configuration error. Unable to load script data");
                    return;
                }
                if (petition == null)
                {
                    _inside_login = false;
                    ShowToast("Network connection error. Unable to load script data");
                    return;
                }

                SetGlobalProperty("petition", petition);
                SetCustomLogo(petition);
                ChangeAppThemeColor(petition);
                // The walk list is fetched only when the petition sets its Walklist flag.
                if (petition.Walklist)
                {
                    GetWalklist();
                }
                GrassrootsRestClient.DownloadResources(petition);

                Logger.CaptureMessage("Navigating to home page", LogLevel.Information);

                App.KnockstatusDatabase.InsertKnockstatuses(petition.KnockStatuses);
                // The petition's LocationList flag picks the first page, and both pages receive
                // the petition's theme colour.
                if (petition.LocationList)
                {
                    await Navigation.PushAsync(new TalviBex.View.LocationListPage(new LocationListViewModel(), petition.GetAppThemeColor()));
                }
                else
                {
                    await Navigation.PushAsync(new TalviBex.View.HomePage(new HomeViewModel(), petition.GetAppThemeColor()));
                }
            }
            else
            {
                ShowToast("Login Error. Login failed");
            }
        }
        catch (Exception e)
        {
            Logger.CaptureException(e, "Login error");
            ShowToast("Login Error. Login failed");
        }
        finally
        {
            IsBusy = false;
            _inside_login = false;
        }
    }

    private OAuthResponse GetOauthToken()
    {
        // Blocks until the token request ends. Its failures surface as an AggregateException,
        // which the outer catch in onLoginClicked turns into the "Login failed" toast.
        return Task.Run(() => GrassrootsRestClient.GetAuthToken(new User(Username, Password))).Result;
    }

    private Petition GetPetition()
    {
        return Task.Run(() => GrassrootsRestClient.GetPetition()).Result;
    }
    private Walklist GetWalklist()
    {
        return Task.Run(() => GrassrootsRestClient.GetWalklist(null, "")).Result;
    }

    private void LoginEvent()
    {
        // Starts the call without awaiting it, so the login continues whatever the outcome of this
        // call.
        Task.Run(() => GrassrootsRestClient.Login());
    }

    private void ChangeAppThemeColor(Petition petition)
    {
        // A null colour leaves the existing app-wide theme colour in place.
        if (petition.GetAppThemeColor() != null)
        {
            // Set app theme color client wide
            Constants.Colors.AppThemeColor = petition.GetAppThemeColor();
        }
    }

    /// <summary>
    /// Picks the first "logos" entry containing "logo_huge". For example, ["a/logo_small.png",
    /// "b/logo_huge.png"] sets CustomLogoUrl to "b/logo_huge.png" and swaps the two flags. A null
    /// list or no match restores the default logo and leaves CustomLogoUrl as it was.
    /// </summary>
    public void SetCustomLogo(Petition petition){
        List<string> logoUrl = petition.GetStringArrayScriptProperty("logos");
        if(logoUrl != null){
         if (logoUrl.Find(val => val.Contains("logo_huge")) != null) {
            CustomLogoUrl = logoUrl.Find(val => val.Contains("logo_huge"));
            LogoEnabled = "false";
            CustomLogoEnabled = "true";
            return;
        }
        }
        LogoEnabled = "true";
        CustomLogoEnabled = "false";
    }
    /// <summary>
    /// Held as the strings "true" and "false", not as a bool, and always set opposite to
    /// CustomLogoEnabled by SetCustomLogo.
    /// </summary>
    public string LogoEnabled
    {
        get => _logoEnabled;
        set => SetProperty(ref _logoEnabled, value);
    }
    public string CustomLogoEnabled
    {
        get => _customLogoEnabled;
        set => SetProperty(ref _customLogoEnabled, value);
    }
    public string CustomLogoUrl
    {
        get => _customLogoUrl;
        set => SetProperty(ref _customLogoUrl, value);
    }

}
