/*
 * Binds the home page to its view model, tints the navigation bar, and makes the back button log
 * out.
 */
using TalviBex.Viewmodel;
using TalviBex.Utils;

namespace TalviBex.View;

public partial class HomePage : ContentPage
{
    private HomeViewModel homeViewModel;

    public HomePage(HomeViewModel homeViewModel, Color backgroundColor)
    {
        InitializeComponent();
        // Hands the view model this page's navigation stack.
        homeViewModel.Navigation = Navigation;
        this.homeViewModel = homeViewModel;
        this.BindingContext = homeViewModel;
        (Application.Current.MainPage as NavigationPage).BarBackgroundColor = backgroundColor;
    }

    protected override bool OnBackButtonPressed()
    {
        // Starts the view model's logout instead of popping the page.
        OnBackPressed();
        return true; // disable back button
    }

    private Task OnBackPressed()
    {
        return this.homeViewModel.onLogoutClicked();
    }
    
}
