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

    /// <summary>Typing an amount chooses the script's "other amount" product, which has no tile of its own.</summary>
    void OtherAmount_TextChanged(object sender, TextChangedEventArgs e)
    {
        var donationViewModel = (DonationViewModel)BindingContext;
        if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            donationViewModel.SelectedProduct = donationViewModel.EmptyAmountProduct;
    }
}
