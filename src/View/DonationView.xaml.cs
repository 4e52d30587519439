using TalviBex.Viewmodel.QuestionViewModels;

namespace TalviBex.View;

public partial class DonationView : ContentView
{
    /// <summary>
    /// The questions page's own BACK and NEXT buttons drive this view; the view model pushes the
    /// payment pages through this view's Navigation.
    /// </summary>
    public DonationView(DonationViewModel donationViewModel)
    {
        InitializeComponent();
        donationViewModel.Navigation = Navigation;
        BindingContext = donationViewModel;
    }
}
