/*
 * Finishes a survey. The submit command stamps the end time, sets the subject's status and saves
 * the subject locally, then either charges a non-cash cart that has items through ExecuteSale or
 * goes straight to uploading the answers. A successful upload pops the navigation stack back to
 * the location list, the walklist or home, and a failed payment offers to submit anyway.
 * ProcessPayment, SubmitSurvey and the dialog are async void, so onSubmitClicked returns and
 * clears IsBusy before their network calls finish, and exceptions raised after their awaits do not
 * reach its catch.
 */
using CommunityToolkit.Mvvm.Messaging;
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
	public class SubmitViewModel : QuestionsViewModel
	{
		private bool isSubmittingSurvey;
		private float progressValue = 0.40f;
		Color _borderColor = Colors.Green;

		/// <summary>
		/// Passes null to the base and stores the answers itself in SurveyAnswers, which the
		/// submit-anyway path reads later.
		/// </summary>
		public SubmitViewModel(PetitionAnswers SurveyAnswers) : base(null)
		{
			SubmitCommand = new Command(() => onSubmitClicked(SurveyAnswers));
			this.SurveyAnswers = SurveyAnswers;
		}

		private void onSubmitClicked(PetitionAnswers surveyAnswers)
		{
			try
			{
				IsBusy = true;
				Logger.CaptureMessage("Submit button clicked", LogLevel.Information);
				IsSubmittingSurvey = true;
				surveyAnswers.SurveyElapsedTime.SurveyEndTime = DeviceHelper.GetDeviceTime();
				surveyAnswers.Subject.Status = "14";
				// A nonzero Hid marks a subject already in the walklist table, which is updated;
				// zero means a new subject, which is inserted.
				if (surveyAnswers.Subject.Hid != 0)
				{
					App.WalklistDatabase.UpdateSubject(surveyAnswers.Subject);
				}
				else
				{
					App.WalklistDatabase.InsertSubject(surveyAnswers.Subject);
				}

				// Payment runs only for a non-cash cart with at least one item; a null, empty or
				// cash cart goes straight to submission.
				if (surveyAnswers.Cart != null && surveyAnswers.Cart.Items.Count > 0 && !surveyAnswers.Cart.IsCash)
				{
					SurveyAnswers.Cart.Serial = "1234";
					SurveyAnswers.Cart.EncryptedTrack = "1234";
					SurveyAnswers.Cart.Track1 = "00";
					SurveyAnswers.Cart.Track2 = "00";
					SurveyAnswers.Cart.Device = "none";

					var executeSale = CreateExecuteSaleData(surveyAnswers);

					ProcessPayment(surveyAnswers, executeSale);
				}
				else
				{
					SubmitSurvey(surveyAnswers);
				}
				IsBusy = false;
			}
			catch (Exception ex)
			{
				IsBusy = false;
				Logger.CaptureException(ex, nameof(onSubmitClicked));
				ShowToast("Error: " + ex.Message);
			}
		}
		public void onAppearing()
		{
			IsBusy = false;
		}
		/// <summary>
		/// Uploads the answers. On success the destination is chosen in order: the location list
		/// when the petition uses one, then the walklist for a subject with a nonzero Hid, else
		/// home. On failure submission is re-enabled so the user can retry.
		/// </summary>
		private async void SubmitSurvey(PetitionAnswers surveyAnswers)
		{	
				var isSuccessful = await GrassrootsRestClient.SaveAnswers(surveyAnswers);
				if (isSuccessful)
				{
					ProgressValue = 1;
					Petition questionPetition = (Petition)GetGlobalProperty("petition");
					if (questionPetition.LocationList)
					{
						GoToLocationPage();
					}
					else if (surveyAnswers.Subject.Hid != 0)
					{
						GoToWalklistPage();
					}
					else
					{
						GoToHomePage();
					}
				}
				else
				{
					Logger.CaptureMessage("Survey Submission failed.", LogLevel.Information);
					IsSubmittingSurvey = false;
					ShowToast("Survey submission failed. Try again.");
				}
		}

		private async void GoToHomePage()
		{
			// Removes the page just below the top until three remain, then pops the top. For
			// example, [A,B,C,D] loses C and then D is popped, leaving [A,B].
			while (Navigation.NavigationStack.Count > 3)
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			await Navigation.PopAsync();
		}

		private async void GoToLocationPage()
		{
			// Trims the same way as GoToHomePage but keeps one more page, so the pop lands on the
			// third page of the stack.
			while (Navigation.NavigationStack.Count > 4)
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			await Navigation.PopAsync();
		}

		private async void GoToWalklistPage()
		{
			var count = Navigation.NavigationStack.Count;
			var walklistFound = false;
			Page questionPage = null;
			// Scans from the top down, so questionPage ends as the lowest page titled "Questions"
			// because later matches overwrite earlier ones.
			for (; count > 0; count--)
			{
				var page = Navigation.NavigationStack[count - 1];
				if (page.Title == "Questions")
				{
					questionPage = page;
				}
				if (page.Title == "Walklist")
				{
					walklistFound = true;
				}
			}

			// With no walklist page anywhere in the stack, a new one is inserted just below the
			// questions page before trimming.
			if (!walklistFound && questionPage != null)
			{
				var walklistPage = new WalklistPage(new WalklistViewModel());
				Navigation.InsertPageBefore(
				  walklistPage,
				  questionPage);
			}
			while (Navigation.NavigationStack.Count > 4)
				Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
			await Navigation.PopAsync();
			// After the pop, the walklist is told to refresh through the default messenger, with
			// the send posted to the main thread.
			MainThread.BeginInvokeOnMainThread(() => WeakReferenceMessenger.Default.Send(new CallRefreshWalklistMessage(true)));
		}

		private async void ProcessPayment(PetitionAnswers surveyAnswers, ExecuteSaleData saleData)
		{
			// Without a connection no sale is attempted. Every failure path, whether a null
			// response, a status other than 1 or a thrown exception, ends in the submit-anyway
			// dialog.
			if (DeviceHelper.IsConnected())
			{
				try
				{
					var executeSaleResponse = await GrassrootsRestClient.ExecuteSale(saleData);

					if (executeSaleResponse != null)
					{
						// The processor's response data is stored on the answers before the status
						// check, so it is uploaded both when the sale succeeds and when the user
						// submits anyway.
						surveyAnswers.PaymentResponse = executeSaleResponse.ResponseData;
						if (executeSaleResponse.Status == 1)
						{
							Logger.CaptureMessage("Exceute Sale successful", LogLevel.Information);
							SubmitSurvey(surveyAnswers);
						}
						else
						{
							Logger.CaptureMessage("ExecuteSale failed." + executeSaleResponse.ResponseData, LogLevel.Information);
							ShowSubmitAnywayDialog(executeSaleResponse.Message);
						}
					}
					else
					{
						ShowSubmitAnywayDialog("Payment Error");
					}
				}
				catch (Exception ex)
				{
					Logger.CaptureException(ex, "Network error. Could not connect to remote host.");
					ShowSubmitAnywayDialog("Network error. Could not connect to remote host.");
				}
			}
			else
			{
				Logger.CaptureMessage("Error: No Network connection.", LogLevel.Warning);
				ShowSubmitAnywayDialog("Error: No Network connection.");
			}
		}

		private async void ShowSubmitAnywayDialog(string message)
		{
			var action = await displayPrompt("Payment Failed",
				message, "Submit Anyway", "Cancel");

			// Confirming uploads the answers held in SurveyAnswers without charging them;
			// cancelling re-enables submission.
			switch (action)
			{
				case true:
					SubmitSurvey(this.SurveyAnswers);
					break;
				case false:
					IsSubmittingSurvey = false;
					break;
			}
		}

		private ExecuteSaleData CreateExecuteSaleData(PetitionAnswers petitionAnswers)
		{
			ExecuteSaleData executesaleData = new ExecuteSaleData();
			AccountInfo pAccountInfo = new AccountInfo();
			BillingAddress pBillingAddress = new BillingAddress();
			executesaleData.MobileSurveyId = petitionAnswers.MobileSurveyId;
			executesaleData.SurveyData = JsonConvert.SerializeObject(petitionAnswers);
			Cart pCart = petitionAnswers.Cart;
			Subject pSubject = petitionAnswers.Subject;
			// Only the first item's cost is charged. The cart keeps the cost in the current culture,
			// so Parse reads it in that culture (and throws on text that is not a number); the
			// server takes the amount in the invariant culture.
			double parsed = double.Parse(pCart.Items[0].Cost);
			executesaleData.Amount = (parsed).ToString(System.Globalization.CultureInfo.InvariantCulture);
			executesaleData.ScriptId = GlobalPetition.Id;
			executesaleData.LocalToken = pCart.MobileId;
			executesaleData.OrderId = DeviceHelper.CreateOrderId();
			executesaleData.Time = DeviceHelper.GetDeviceTime();
			executesaleData.IMEI = DeviceHelper.GetDeviceIndentifier();
			executesaleData.PaymentProcessorTypeId = pCart.PaymentProcessorTypeId;
			executesaleData.RecurringPattern = pCart.Recurring;

			// ACH carts carry account and routing numbers. Card carts set only the method type,
			// and for the IATS processor they also mark the sale as a hosted-form payment. Any
			// other method type leaves PaymentMethodType unset.
			if (pCart.PaymentMethodType == Constants.PaymentMethodType.ACH)
			{
				executesaleData.PaymentMethodType = Constants.PaymentMethodType.ACH;
				pAccountInfo.AccountNumber = pCart.ACHAccount;
				pAccountInfo.RoutingNumber = pCart.ABARouting;
			}
			else if (pCart.PaymentMethodType == Constants.PaymentMethodType.CC)
			{
				executesaleData.PaymentMethodType = Constants.PaymentMethodType.CC;
				if (
					pCart.PaymentProcessorTypeId == Constants.PaymentProcessors.IATS)
				{
					executesaleData.IsHostedFormPayment = true;
				}
			}

			// The name and billing address come from the subject whatever the payment method.
			pAccountInfo.FirstName = pSubject.FirstName;
			pAccountInfo.LastName = pSubject.LastName;
			executesaleData.AccountInfo = pAccountInfo;
			pBillingAddress.Name = pSubject.FullName;
			pBillingAddress.Address1 = pSubject.Address;
			pBillingAddress.Address2 = pSubject.Apartment;
			pBillingAddress.City = pSubject.City;
			pBillingAddress.StateProvince = pSubject.State;
			pBillingAddress.EmailAddress = pSubject.Email;
			pBillingAddress.PostalCode = pSubject.Zip;
			pBillingAddress.PhoneNumber = pSubject.Cell;

			executesaleData.BillingAddress = pBillingAddress;

			return executesaleData;
		}

		public ICommand SubmitCommand { get; }

		/// <summary>
		/// A return value of -1 from InsertSubject is treated as failure; either way the result is
		/// only logged.
		/// </summary>
		public void InsertNewSubject(Subject subject)
		{
			if (App.WalklistDatabase.InsertSubject(subject) != -1)
			{
				Logger.CaptureMessage("Inserted new subject in the walklist table.", LogLevel.Information);
			}
			else
			{
				Logger.CaptureMessage("Subject insert failed.", LogLevel.Information);
			}
		}
		public bool IsSubmittingSurvey
		{
			get => isSubmittingSurvey;
			set => SetProperty(ref isSubmittingSurvey, value);
		}
		public float ProgressValue
		{
			get => progressValue;
			set => SetProperty(ref progressValue, value);
		}

		public Color BorderColor
		{
			get => _borderColor;
			set => SetProperty(ref _borderColor, value);
		}
	}
}
