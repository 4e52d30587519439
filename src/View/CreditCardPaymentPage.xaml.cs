/*
 * Binds the page to its payment view model, shares the page's navigation with it, and passes the
 * URL of any successfully loaded web page containing "PaymentResultAnon" to the view model.
 */
using TalviBex.Viewmodel;

namespace TalviBex.View;

public partial class CreditCardPaymentPage : ContentPage
{
    CreditCardPaymentViewModel creditCardPaymentViewModel;

    public CreditCardPaymentPage(CreditCardPaymentViewModel creditCardPaymentViewModel)
    {
        InitializeComponent();
        BindingContext = creditCardPaymentViewModel;
        this.creditCardPaymentViewModel = creditCardPaymentViewModel;
        // Gives the view model this page's navigation stack so it can navigate from here.
        creditCardPaymentViewModel.Navigation = this.Navigation;

    }

    void WebView_Navigated(object sender, WebNavigatedEventArgs e)
    {
        switch (e.Result)
        {
            case WebNavigationResult.Success:
                // Other successful loads, and all cancelled, failed or timed-out navigations, are
                // ignored.
                if (e.Url.Contains("PaymentResultAnon"))
                {
                    creditCardPaymentViewModel.OnPaymentResult(e.Url);
                }
                break;
        }
    }
}
