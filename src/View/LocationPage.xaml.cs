/*
 * Displays a page bound to an injected LocationViewModel, which it gives this page's navigation.
 * Each time the page appears, it calls the view model's onAppearing and clears the list selection.
 * A row's quick-survey button passes that row's address to SurveyThisAddress.
 */
using CommunityToolkit.Maui.Views;
using TalviBex.Model;
using TalviBex.Viewmodel;
namespace TalviBex.View
{
    public partial class LocationPage : ContentPage
    {
        public LocationPage(LocationViewModel location_view_model)
        {
            InitializeComponent();
            // Gives the view model this page's navigation stack so it can navigate on the page's
            // behalf.
            location_view_model.Navigation = this.Navigation;
            this.BindingContext = location_view_model;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (this.BindingContext as LocationViewModel).onAppearing();
            // Clears the selection so no row stays highlighted when the page returns.
            Walklist.SelectedItem = null;
        }

        private void Quick_Survey_button_Clicked(object sender, EventArgs e)
        {
            // The button's parent carries the row item as its BindingContext; the as-cast gives
            // null if that item is not a WalklistAddress.
            WalklistFilterViewModel.WalklistAddress walklistAddress = (sender as Button).Parent.BindingContext as WalklistFilterViewModel.WalklistAddress;
            (this.BindingContext as LocationViewModel).SurveyThisAddress(walklistAddress);
        }
    }
}
