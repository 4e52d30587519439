/*
 * Binds the page to the view model it is given and hands that view model the page's Navigation.
 */
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class ACHPaymentPage : ContentPage
{
    public ACHPaymentPage(ACHPaymentViewModel achPaymentViewModel)
    {
        InitializeComponent();

        BindingContext = achPaymentViewModel;
        achPaymentViewModel.Navigation = Navigation;
    }
}
