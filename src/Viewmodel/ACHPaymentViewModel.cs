/*
 * Collects a bank routing number and account number and checks only their lengths. It then writes
 * them into the cart of the survey answers as an ACH payment and pushes the submit page built from
 * those same answers. Back simply pops the current page.
 */
using TalviBex.Model;
using TalviBex.View;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
    public class ACHPaymentViewModel : QuestionsViewModel
    {
        #region Fields

        private string _routingNumber = "";
        private string _accountNumber = "";

        #endregion

        #region Constructor
        /// <summary>
        /// Passes null where the card payment step passes its source question; the survey answers
        /// are kept for the cart and the submit page.
        /// </summary>
        public ACHPaymentViewModel(PetitionAnswers SurveyAnswers) : base(null)
        {
            BackButtonCommand = new Command(() => { Navigation.PopAsync(); });
            NextButtonCommand = new Command(() => { OnNextButtonClicked(); });
            this.SurveyAnswers = SurveyAnswers;
        }
        #endregion
        public void OnNextButtonClicked()
        {
            // Only lengths are checked, not digits: "12345678" (8 characters) shows this toast and
            // stays on the page. An untouched field is an empty string and fails too.
            if (RoutingNumber.Length != 9)
            {
                ShowToast("Please enter a valid 9-digit routing number.");
                return;
            }

            // Accepts 4 to 17 characters inclusive, so 3 or 18 characters stop here.
            if (AccountNumber.Length < 4 || AccountNumber.Length > 17)
            {
                ShowToast("Please enter a valid Account number");
                return;
            }

            var achData = new ACHData(RoutingNumber, AccountNumber);
            SetCartForACHPayment(achData);
            var submitViewModel = new SubmitViewModel(SurveyAnswers);
            Navigation.PushAsync(new SubmitPage(submitViewModel));
        }

        /// <summary>
        /// Each call stamps a new GUID as the cart's mobile id and takes the processor id from the
        /// global petition. The cart is filled before the submit view model is created from the
        /// answers.
        /// </summary>
        public void SetCartForACHPayment(ACHData achData)
        {
            Cart cart = SurveyAnswers.Cart;
            cart.MobileId = Guid.NewGuid().ToString();
            cart.IsACH = true;
            cart.PaymentProcessorTypeId = GlobalPetition.PaymentProcessorId;
            cart.PaymentMethodType = Constants.PaymentMethodType.ACH;
            cart.ABARouting = achData.ABARouting;
            cart.ACHAccount = achData.ACHAccount;
            cart.ACHType = achData.ACHType;
        }

        #region Properties

        public string RoutingNumber
        {
            get => _routingNumber;
            set => SetProperty(ref _routingNumber, value);
        }

        public string AccountNumber
        {
            get => _accountNumber;
            set => SetProperty(ref _accountNumber, value);
        }

        public ICommand BackButtonCommand
        {
            get;
        }

        public ICommand NextButtonCommand
        {
            get;
        }
        #endregion
    }
}
