/*
 * Code-behind that forwards a location list page's lifecycle and control events to a
 * LocationListViewModel, which also receives this page's Navigation. Most handlers first set
 * ShowMenu false, so only the toolbar item can open the menu.
 */
using TalviBex.CustomControls;
using TalviBex.Model;
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class LocationListPage : ContentPage
{
    LocationListViewModel LocationListViewModel;
    public LocationListPage(LocationListViewModel LocationListViewModel, Color backgroundColor)
	{
        InitializeComponent();
        LocationListViewModel.ShowMenu = false;
        // Gives the view model this page's Navigation to navigate with.
        LocationListViewModel.Navigation = this.Navigation;
        this.LocationListViewModel = LocationListViewModel;
        BindingContext = LocationListViewModel;
        (Application.Current.MainPage as NavigationPage).BarBackgroundColor = backgroundColor;
    }
    /// <summary>
    /// Returning true suppresses the default back navigation; the back button instead runs the view
    /// model's logout handler, whose task is not awaited here.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        LocationListViewModel.ShowMenu = false;
        OnBackPressed();
        return true;
    }
    Task OnBackPressed()
    {
        LocationListViewModel.ShowMenu = false;
        return LocationListViewModel.onLogoutClicked();
    }
    protected override void OnAppearing()
    {
        LocationListViewModel.ShowMenu = false;
        LocationListViewModel.onAppearing(ToolbarItems);
        base.OnAppearing();
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        LocationListViewModel.ShowMenu = false;
        base.OnNavigatedTo(args);

        LocationListViewModel.onNavigatedTo(args);
    }
    private void LocationName_Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Runs on every text change, so OnLocation is called once per change to the entry's text.
        LocationListViewModel.OnLocation();
    }

    private void ListView_Unfocused(object sender, FocusEventArgs e)
    {
        LocationListViewModel.ShowMenu = false;
    }

    private void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        // Clearing the selection before toggling means the menu opens with no item selected.
        menu.SelectedItems.Clear();
        LocationListViewModel.ToggleMenu();
    }

    private void LocationName_Entry_Focused(object sender, FocusEventArgs e)
    {
        LocationListViewModel.ShowMenu = false;
    }
}
