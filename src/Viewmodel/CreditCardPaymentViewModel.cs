/*
 * Runs the card payment step. The constructor builds a payment page URL from the first cart item
 * and the subject's address. On Android that URL is exposed through PaymentUrl for an embedded
 * page, with the navigation buttons and Next hidden. Elsewhere PaymentUrl shows a placeholder and
 * the URL opens in the system browser. OnPaymentResult matches result URLs by substring; on
 * success, as with the Next command, it updates the cart and resumes at the source question on the
 * main thread. The token made while building the URL is sent as localToken and later stored as the
 * cart's mobile id, which links the two.
 */
using TalviBex.Model;
using TalviBex.Utils;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
    public class CreditCardPaymentViewModel : QuestionsViewModel
    {
        /// <summary>
        /// Typed as object because it holds either a URL string (Android) or an HtmlWebViewSource
        /// placeholder.
        /// </summary>
        private object _paymentUrl;
        private string _paymentToken;
        /// <summary>
        /// Matched with Contains in OnPaymentResult; the success marker is followed by the local
        /// token.
        /// </summary>
        public string SPREEDLY_CANCEL = "PaymentResultAnon.aspx?action=cancel";
        public string SPREEDLY_ERROR = "PaymentResultAnon.aspx?error=true";
        public string SPREEDLY_SUCCESS = "PaymentResultAnon.aspx?localToken=";
        public string SPREEDLY_NO_CONNECTION = "NO_CONNECTION";
        private bool _hideNavigationButtons = true;
        private bool showNextButton = true;


        public CreditCardPaymentViewModel(PetitionAnswers SurveyAnswers, Question sourceQuestion) : base(sourceQuestion)
        {
            this.SurveyAnswers = SurveyAnswers;
            NextButtonCommand = new Command(() => { GoToSubmitPage(); });
            BackButtonCommand = new Command(() => { GoBackToPreviousPage(); });
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                HideNavigationButtons = true;
                PaymentUrl = GetPaymentUrl();
                ShowNextButton = false;
            }
            else
            {
                HideNavigationButtons = false;
                PaymentUrl = new HtmlWebViewSource() { Html = "<h1>Please click Next to continue</h1>" };
                // The browser open is async void and not awaited, so the constructor returns
                // before it completes.
                OpenBrowserForPayment(GetPaymentUrl());
            }
        }

        private async void OpenBrowserForPayment(string url)
        {
            // Null is what the URL builders return on failure, and nothing opens then.
            if (string.IsNullOrWhiteSpace(url))
                return;

            await Browser.Default.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
        }

        private string GetPaymentUrl()
        {
            try
            {
                // A fresh token is made on each call; it becomes the localToken in the URL and
                // later the cart's MobileId.
                PaymentToken = Guid.NewGuid().ToString();
                SurveyAnswers.Cart.PaymentMethodType = Constants.PaymentMethodType.CC;
                // Ingenico is swapped for Spreedly here, and any other processor id passes through
                // unchanged.
                SurveyAnswers.Cart.PaymentProcessorTypeId = GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.INGENICO
                    ? Constants.PaymentProcessors.SPREEDLY
                    : GlobalPetition.PaymentProcessorId;

                return SurveyAnswers.Cart != null
                    ? GetIFramePaymentUrl(PaymentToken, SurveyAnswers.Cart, SurveyAnswers.Subject)
                    : (string)null;
            }
            catch (Exception ex)
            {
                // Any failure becomes a toast and a null URL, so on Android PaymentUrl then holds
                // null.
                ShowToast("Unable to get payment URL: " + ex.Message);
                return null;
            }
        }

        private void GoBackToPreviousPage()
        {
            Navigation.PopAsync();
        }

        private void GoToSubmitPage()
        {
            // The cart is updated before resuming, so the resumed flow sees the card settings.
            SetCartForCreditCardPayment();
            try
            {
                MainThread.BeginInvokeOnMainThread(() => { ResumeAtSourceQuestion(); });
            }
            catch (Exception ex)
            {
                ShowToast("Unable to resume at source question: " + ex.Message);
            }
        }

        public void OnPaymentResult(string url)
        {
            Utils.Logger.CaptureMessage(url, Microsoft.Extensions.Logging.LogLevel.Information);

            // Checked in this order, and the first match wins. A cancel URL does nothing and an
            // unmatched URL is ignored. For example ".../PaymentResultAnon.aspx?localToken=abc"
            // goes to the submit step.
            if (url.Contains(SPREEDLY_SUCCESS))
            {
                GoToSubmitPage();
            }
            else if (url.Contains(SPREEDLY_NO_CONNECTION))
            {
                ShowToast("No network connection.");
            }
            else if (url.Contains(SPREEDLY_CANCEL))
            {
            }
            else if (url.Contains(SPREEDLY_ERROR))
            {
                ShowToast("Payment error");
            }
        }

        private void SetCartForCreditCardPayment()
        {
            try
            {
                Cart cart = SurveyAnswers.Cart;
                cart.MobileId = PaymentToken;
                cart.IsSpreedly = true;
                // Unlike GetPaymentUrl, this maps Vantiv to Spreedly as well. A Vantiv petition's
                // cart therefore keeps Vantiv while the URL is built and switches to Spreedly once
                // payment finishes.
                cart.PaymentProcessorTypeId = GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.VANTIV ||
                                              GlobalPetition.PaymentProcessorId == Constants.PaymentProcessors.INGENICO
                    ? Constants.PaymentProcessors.SPREEDLY
                    : GlobalPetition.PaymentProcessorId;
                cart.PaymentMethodType = Constants.PaymentMethodType.CC;
            }
            catch (Exception ex)
            {
                ShowToast("Unable to set cart: " + ex.Message);
            }
        }

        private string GetIFramePaymentUrl(string localToken, Cart cart, Subject subject)
        {
            try
            {
                // Only the first item's cost is sent; an empty cart shows a toast and returns
                // null.
                if (cart.Items.Count > 0)
                {
                    ProductOrder productOrder = cart.Items[0];
                    string encodedName = System.Net.WebUtility.UrlEncode(subject.FullName);
                    string encodedAddress = System.Net.WebUtility.UrlEncode(subject.Address);
                    string encodedApartment = System.Net.WebUtility.UrlEncode(subject.Apartment);
                    string encodedCity = System.Net.WebUtility.UrlEncode(subject.City);
                    string encodedState = System.Net.WebUtility.UrlEncode(subject.State);
                    string encodedZip = System.Net.WebUtility.UrlEncode(subject.Zip);
                    // A missing "username" entry encodes to null, which interpolates as an empty
                    // UserName.
                    var username = System.Net.WebUtility.UrlEncode(CoreViewModel.GetGlobalProperty("username") as string);
                    var paymentProcessorTypeId = cart.PaymentProcessorTypeId;
                    // Vantiv or IATS is replaced by the petition's first configured processor
                    // type. By this point GetPaymentUrl has already turned Ingenico into Spreedly.
                    if (paymentProcessorTypeId == Constants.PaymentProcessors.VANTIV || paymentProcessorTypeId == Constants.PaymentProcessors.IATS)
                        paymentProcessorTypeId = GlobalPetition.PaymentProcessors[0].ProcessorTypeId;
                    // The cart keeps the cost in the current culture; the page takes the amount in
                    // the invariant culture.
                    var amount = decimal.Parse(productOrder.Cost).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // Currency is fixed to USD. Replace then removes every "/api" substring from
                    // the full URL returned by Constants.URLS.Get.
                    return $"{Constants.URLS.Get($"/PaymentRequestAnon.aspx?scriptId={GlobalPetition.Id}&localToken={PaymentToken}&amount={amount}&currency=USD&imei={DeviceHelper.GetDeviceIndentifier()}&recurringPattern={cart.Recurring}&Address1={encodedAddress}&Address2={encodedApartment}&City={encodedCity}&StateProvince={encodedState}&PostalCode={encodedZip}&PaymentProcessorTypeId={paymentProcessorTypeId}&name={encodedName}&UserName={username}")}"
                            .Replace("/api", "");
                }
                else
                {
                    ShowToast("Cart not found");
                }
                return null;
            }
            catch (Exception ex)
            {
                ShowToast("Unable to get iFrame URL: " + ex.Message);
                return null;
            }
        }

        #region Properties

        public object PaymentUrl
        {
            get => _paymentUrl;
            set => SetProperty(ref _paymentUrl, value);
        }

        public string PaymentToken
        {
            get => _paymentToken;
            set => SetProperty(ref _paymentToken, value);
        }

        public bool HideNavigationButtons
        {
            get => _hideNavigationButtons;
            set => SetProperty(ref _hideNavigationButtons, value);
        }

        /// <summary>
        /// Cleared on Android in the constructor; other platforms keep the default of true.
        /// </summary>
        public bool ShowNextButton
        {
            get => showNextButton;
            set => SetProperty(ref showNextButton, value);
        }

        public ICommand NextButtonCommand { get; }
        public ICommand BackButtonCommand { get; }
        #endregion
    }
}
