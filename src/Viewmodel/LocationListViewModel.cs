/*
 * Drives the location list screen: it loads locations from the server, filters them by the typed
 * name, opens a location page when one is selected, and builds and dispatches the overflow menu.
 * The menu is built in onAppearing as secondary toolbar items that all share MenuCommand, and each
 * item's text is passed to onMenuClicked, which routes it to the reports, marketing, log-sending,
 * diagnostics or logout handlers. SelectedMenu feeds the same dispatcher, so picking a menu entry
 * by binding or by toolbar ends in the same place. Refresh and busy flags are raised on entry and
 * cleared in onRefreshLocations and onNavigatedTo, and a private guard stops overlapping
 * refreshes.
 */
using System.Collections.ObjectModel;
using TalviBex.Data.Remote;
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using TalviBex.View.QuestionViews;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace TalviBex.Viewmodel;

public class LocationListViewModel : CoreViewModel
{
    private ObservableCollection<Model.Location> _filtered_locations;
    private bool _refreshing;
    public Command RefreshLocationsCommand { get; }
    private string _selected_menu;
    private bool _show_menu;
    public INavigation Navigation;
    private Model.Location _selectedLocation;
    
    public bool IsLocationsRefreshing
    {
        // Bound refresh indicator; onNavigatedTo raises it and onRefreshLocations always lowers
        // it, even when offline or after an error.
        get => _refreshing;
        set
        {
            SetProperty(ref _refreshing, value);
        }
    }
    
    public string SelectedMenu
    {
        get => _selected_menu;
        set
        {
            SetProperty(ref _selected_menu, value);
            // Setting null or empty only clears the selection, so onAppearing can reset it without
            // running a menu action.
            if (!string.IsNullOrEmpty(value))
            {
                ShowMenu = false;
                onMenuClicked(value);
            }
        }
    }
    
    public bool ShowMenu
    {
        get => _show_menu;
        set => SetProperty(ref _show_menu, value);
    }
    
    public void ToggleMenu()
    {
        ShowMenu = !ShowMenu;
    }

    public ObservableCollection<string> MenuItems
    {
        get => _menu_items;
        set => SetProperty(ref _menu_items, value);
    }
    
    private ObservableCollection<string> _menu_items = new ObservableCollection<string>();
    
    public LocationListViewModel()
    {
        // The logo is chosen from the global petition before any command exists, so the logo flags
        // are set from the first read.
        SetCustomLogo(GlobalPetition);
        MenuCommand = new Command<string>(
            execute: (string param) =>
            {
                onMenuClicked(param);
            }
        );
        RefreshLocationsCommand = new Command(() =>
        {
            onRefreshLocations();
        });
    }

    public void OnLocation()
    {
        if (LocationList != null)
        {
            // Case-insensitive substring match, so typing "bri" keeps a location named "Bristol";
            // if nothing has been loaded yet, the current filtered list is left as it is.
            FilteredLocations = new ObservableCollection<Model.Location>(LocationList.Locations.Where(w => w.Name.Contains(LocationName,StringComparison.OrdinalIgnoreCase)));
        }
    }

    public LocationList LocationList { get; set; }

    public Model.Location SelectedLocation
    {
        get => _selectedLocation;
        set
        {
            // A non-null value opens the location page every time it is assigned, even if it
            // equals the current selection; only the highlight bookkeeping below is skipped for a
            // repeat.
            if (value != null)
            {
                Navigation.PushAsync(new LocationPage(new LocationViewModel(value.Name)));
            }

            if (_selectedLocation != value)
            {
                // Keeps at most one location flagged IsSelected: the old one is unflagged before
                // the new one is flagged.
                if (_selectedLocation != null)
                {
                    _selectedLocation.IsSelected = false;
                }

                _selectedLocation = value;
                if (_selectedLocation != null)
                {
                    _selectedLocation.IsSelected = true;
                }

                OnPropertyChanged(nameof(SelectedLocation));
            }
        }
    }

    public ObservableCollection<Model.Location> FilteredLocations
    {
        get => _filtered_locations;
        set
        {
            SetProperty(ref _filtered_locations, value);
        }
    }
    
    private LocationList GetLocationList() 
    {
        // Runs the request on the thread pool and blocks the caller until the list arrives.
        return Task.Run(() => GrassrootsRestClient.GetLocationList()).Result;
    }

    private bool _inside_refreshing = false;

    public void onRefreshLocations()
    {
        // Guards against a second refresh starting while one is still running.
        if (_inside_refreshing)
        {
            return;
        }

        _inside_refreshing = true;
        IsBusy = true;
        try
        {
            if (DeviceHelper.IsConnected())
            {
                LocationList = GetLocationList();
                // With LocationName empty every location matches, so a fresh load shows the whole list.
                FilteredLocations = new ObservableCollection<Model.Location>(LocationList.Locations.Where(w => w.Name.Contains(LocationName,StringComparison.OrdinalIgnoreCase)));            
            }        
        }
        catch (Exception e)
        {
            Logger.CaptureException(e, "onRefreshLocations()");
        }

        // The three flags are reset after the try/catch, so they clear both after success and
        // after a logged exception.
        IsLocationsRefreshing = false;
        _inside_refreshing = false;
        IsBusy = false;
    }
    
    public void onAppearing(IList<ToolbarItem> toolbar_items )
    {
        IsBusy = true;
        // Clearing both selections lets the same location or menu entry be chosen again after
        // returning to this page.
        SelectedLocation = null;
        SelectedMenu = null;
        // A single existing item is removed so the menu below can be built; with more than one
        // item the menu is taken as already built and left alone.
        if (toolbar_items.Count == 1)
        {
            toolbar_items.Clear();
        }
        
        if (toolbar_items.Any())
        {
            return;
        }
        // Priority counts up from 0 in the order items are added, so with marketing shown and
        // reports enabled the items get Marketing 0, Reports 1, Send Logs 2, Diagnostics 3, Logout
        // 4; without marketing, Reports starts at 0.
        var priority = 0;
        if (ShowMarketingMenu())
        {
            var marketingMenu = new ToolbarItem
            {
                Text = "Marketing",
                Order = ToolbarItemOrder.Secondary,
                Priority = priority++,
                CommandParameter = "Marketing",
                Command = MenuCommand
            };
            
            toolbar_items.Add(marketingMenu);
        }

        // Reports is shown unless the script sets this property to true.
        if (!GlobalPetition.GetBooleanScriptProperty("DisableXamarinReportsButton"))
        {
            var reportMenu = new ToolbarItem
            {
                Text = "Reports",
                Order = ToolbarItemOrder.Secondary,
                Priority = priority++,
                CommandParameter = "Reports",
                Command = MenuCommand
            };

            toolbar_items.Add(reportMenu);
        }
        var sendLogMenu = new ToolbarItem
        {
            Text = "Send Logs",
            Order = ToolbarItemOrder.Secondary,
            Priority = priority++,
            CommandParameter = "Send Logs",
            Command = MenuCommand
        };
        
        toolbar_items.Add(sendLogMenu);
        
        var diagnosticMenu = new ToolbarItem
        {
            Text = "Diagnostics",
            Order = ToolbarItemOrder.Secondary,
            Priority = priority++,
            CommandParameter = "Diagnostics",
            Command = MenuCommand
        };
        
        toolbar_items.Add(diagnosticMenu);
        
        var menuItem = new ToolbarItem
        {
            Text = "Logout",
            Order = ToolbarItemOrder.Secondary,
            Priority = priority++,
            CommandParameter = "Logout",
            Command = MenuCommand
        };

        toolbar_items.Add(menuItem);
    }
    
    public void onNavigatedTo(NavigatedToEventArgs args)
    {
        IsLocationsRefreshing = true;
    }

    private bool ShowMarketingMenu()
    {
        var marketingUrls = GlobalPetition.GetMarketingMaterialUrls();
                
        // True only when the URL list exists and has at least one entry; a null list hides the
        // menu.
        if (marketingUrls is { Count: > 0 })
        {
            return true;
        }

        return false;
    }
    
    private async Task onReportsClicked() 
    {
        Logger.CaptureMessage("Reports button clicked", LogLevel.Information);
        // Report names are read from a JSON string array stored in preferences, for example
        // ["Daily","Weekly"].
        if (Preferences.ContainsKey("mobile_reports"))
        {
            var reportsString = Preferences.Get("mobile_reports", null);
            // A stored "null" makes the deserializer return null, which the check below takes as no
            // reports.
            var reportNames = JsonConvert.DeserializeObject<List<string>>(reportsString)?.ToArray();
                            
            if (reportNames is null || reportNames.Length == 0)
            {
                ShowToast("No reports available");
                return;
            }

            // The action sheet has no cancel or destroy button; a dismissed sheet returns null and
            // an empty pick is ignored.
            var chosenReport = await displayActionSheet("Choose Report", null, null, reportNames);
            if (chosenReport != null && chosenReport.Length > 0)
            {
                var reportResult = await GrassrootsRestClient.GetMobileReport(chosenReport);
                await Navigation.PushAsync(new ReportsPage(new ReportsViewModel(chosenReport, reportResult)));
            }
        }
        else
        {
            Logger.CaptureMessage("No reports found in preferences. Getting reports again.", LogLevel.Information);
            // When nothing is stored, this only requests the report list again; no sheet is shown,
            // so the user has to open Reports again afterwards.
            await GrassrootsRestClient.GetListOfAvailableReports();
        }
    }
    
    public async void onMenuClicked(string param)
    {
      
        // Both "Cancel Survey" and "Logout" lead to the same logout confirmation; any other text
        // does nothing.
        switch (param)
        {
            case "Cancel Survey":
                await onLogoutClicked();
                break;
            case "Reports":
                await onReportsClicked();
                break;
            case "Marketing":
                await onMarketingClicked();
                break;
            case "Send Logs":
                await onSendLogs();
                break;
            case "Diagnostics":
                onDiagnosticsClicked();
                break;
            case "Logout":
                await onLogoutClicked();
                break;
        }
    }
    
    private bool IsInternetAvailable()
    {
        return Connectivity.Current.NetworkAccess == NetworkAccess.Internet;
    }

    private async Task onSendLogs()
    {
        // Only full internet access counts; limited or local-only access goes to the alert below.
        if (IsInternetAvailable())
        {
            try
            {
                var sendLogPopup = new SendLogsPopup(GlobalPetition);
                // The popup reports its outcome through Ok; it is closed first and then the result
                // alert is shown.
                sendLogPopup.Ok += async (Ok) =>
                {
                    await sendLogPopup.ClosePage();
                    sendLogPopup = null;
                    if (Ok)
                    {
                        await displayAlert("Logs sent", "Logs sent successfully.");
                    }
                    else
                    {
                        await displayAlert("Logs sent", "Error while sending logs.");
                    }
                    
                };

                sendLogPopup.Show(true);
            }
            catch (Exception exc)
            {
                // Only errors raised while creating or showing the popup are caught here, not
                // those in the Ok handler, which runs later.
                Logger.CaptureException(exc, "Encountered exception during Send log files via email");
            }
        }
        else
        {
            await displayAlert("Notification", "Internet access is required for sending logs.");
        }
    }

    public void onDiagnosticsClicked()
    {
        Logger.CaptureMessage("Diagnostics button clicked", LogLevel.Information);
        Navigation.PushAsync(new DiagnosticsPage(new DiagnosticsViewModel()));
    }
    
    public async Task onLogoutClicked()
    {
        Logger.CaptureMessage("Logout button clicked", LogLevel.Information);
        var chosen_action = await displayActionSheet("Would you like to log out?", null, null, "Yes", "No");
        // A dismissed sheet returns null and nothing is logged; only the exact text "Yes" logs
        // out.
        if (chosen_action is not null)
        {
            if (chosen_action.Equals("Yes"))
            {
                Logger.CaptureMessage("User logged out", LogLevel.Information);

                Logger.CaptureMessage("User logging out. Clearing out local database.", LogLevel.Information);
                Logout();
                
                // The local data is cleared first, then the navigation stack is popped back to its
                // root page.
                await Navigation.PopToRootAsync();
            } else {
                Logger.CaptureMessage("Logout action cancelled.", LogLevel.Information);
            }
        }
    }
    
    private async Task onMarketingClicked()
    {
        Logger.CaptureMessage("Marketing button clicked", LogLevel.Information);
        Logger.CaptureMessage("Marketing button clicked", LogLevel.Information);
        await Navigation.PushAsync(new MarketingPage(new MarketingViewModel()));
    }
    
    public void Logout()
    {
        // Both local tables are emptied synchronously; the server logout is started on the thread
        // pool and not awaited.
        App.WalklistDatabase.DeleteAllSubjects();
        App.KnockstatusDatabase.DeleteAllKnockStatuses();
        Task.Run(() => GrassrootsRestClient.Logout());
    }
    
    // Set logo. Uses the huge logo from the script's logo list when present,
    // else falls back to the default logo.
    public void SetCustomLogo(Petition petition)
    {
        var logo_urls = petition.GetStringArrayScriptProperty("logos");
        if (logo_urls != null)
        {
            // The first URL containing "logo_huge" wins, so ["x/logo_small.png","x/logo_huge.png"]
            // sets CustomLogoUrl to "x/logo_huge.png".
            if (logo_urls.Find(val => val.Contains("logo_huge")) is not null)
            {
                CustomLogoUrl = logo_urls.Find(val => val.Contains("logo_huge"));
                // The visibility flags are the strings "true" and "false", not booleans, and they
                // are always set as an opposite pair.
                LogoEnabled = "false";
                CustomLogoEnabled = "true";
                return;
            }
        }

        LogoEnabled = "true";
        CustomLogoEnabled = "false";
    }

    public Command<string> MenuCommand { get; }
    public Command MarketingCommand { get; }

    private string _logoEnabled = "true";

    public string LogoEnabled
    {
        get => _logoEnabled;
        set => SetProperty(ref _logoEnabled, value);
    }

    private string _customLogoEnabled = "false";

    public string CustomLogoEnabled
    {
        get => _customLogoEnabled;
        set
        {
            SetProperty(ref _customLogoEnabled, value);
        }
    }

    private string _customLogoUrl = "";
    public string CustomLogoUrl
    {
        get => _customLogoUrl;
        set => SetProperty(ref _customLogoUrl, value);
    }

    private string _location_name = string.Empty;

    public string LocationName
    {
        get => _location_name;
        set
        {
            SetProperty(ref _location_name, value);
        }
    }
}
