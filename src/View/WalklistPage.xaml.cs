using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class WalklistPage : ContentPage
{
    public WalklistPage(WalklistViewModel walklistViewModel)
    {
        InitializeComponent();
        // The view model pushes the filter and address pages through this page's stack.
        walklistViewModel.Navigation = Navigation;
        BindingContext = walklistViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as WalklistViewModel).onAppearing();
        // Clearing the selection lets a tap on the same address open it again on return.
        Walklist.SelectedItem = null;
    }

    private void Quick_Survey_button_Clicked(object sender, EventArgs e)
    {
        // The button's parent layout inherits the tapped row's address as its binding context.
        var walklistAddress = (sender as Button).Parent.BindingContext as WalklistFilterViewModel.WalklistAddress;
        (BindingContext as WalklistViewModel).SurveyThisAddress(walklistAddress);
    }
}
