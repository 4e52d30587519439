/*
 * Drives the home screen: the constructor wires each button to a command, sets the logo and
 * marketing flags and reads per-button enable switches from the global petition's script
 * properties. Each click handler logs the click and then pushes a page or shows a toast or action
 * sheet through the public Navigation field. That field is not set here, so the owner must assign
 * it before any command runs. Logout clears the local walk-list and knock-status stores, starts
 * the server logout without waiting for it, and returns to the root page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using TalviBex.View.QuestionViews;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Syncfusion.Maui.Popup;
using System.IO.Compression;

namespace TalviBex.Viewmodel
{
	public class HomeViewModel : CoreViewModel
	{
		public INavigation Navigation;
		private ContactInfoAutofillSearchPopup searchPopup;
		private bool newRecordButtonEnabled;
		private bool subjectSearchButton;
		private bool walklistButtonEnabled;
		private bool mapButtonEnabled;
		private bool reportsButtonEnabled;
		/// <summary>
		/// Set by every constructor call, so it refers to the most recently built home view model.
		/// </summary>
		public static HomeViewModel Instance
		{
			get;
			set;
		}

		/// <summary>
		/// The logo and marketing flags are held as the strings "true" and "false", not as bools,
		/// and the bound view receives these strings.
		/// </summary>
		private string _logoEnabled = "true";
		private string _customLogoEnabled = "false";
		private string _customLogoUrl = "";
		private string _showMarketingButton = "false";

		public HomeViewModel()
		{
			Instance = this;

			MyWalklistCommand = new Command(async () => await onMyWalklistClicked());
			MapCommand = new Command(async () => await onMapClicked());
			ReportsCommand = new Command(async () => await onReportsClicked());
			NewRecordCommand = new Command(async () => await onNewRecordClicked());
			MarketingCommand = new Command(async () => await onMarketingClicked());
			SubjectSearchCommand = new Command(async () => await onSubjectSearchClicked());

			// The logo and marketing state is read from GlobalPetition once, at construction.
			// Later changes to the petition are not picked up unless these methods are called
			// again.
			SetCustomLogo(GlobalPetition);

			SetMarketingMaterialsButton();

			LogoutCommand = new Command(async () => await onLogoutClicked());
			DiagnosticsCommand = new Command(() => onDiagnosticsClicked());

			// Each script property turns its button off. For example, DisableXamarinMapButton =
			// true gives MapButtonEnabled = false. The subject search button is the exception and
			// is always shown.
			NewRecordButtonEnabled = !GlobalPetition.GetBooleanScriptProperty("DisableXamarinNewRecordButton");
			ShowSubjectSearchButton = true;
			WalklistButtonEnabled = !GlobalPetition.GetBooleanScriptProperty("DisableXamarinWalklistButton");
			MapButtonEnabled = !GlobalPetition.GetBooleanScriptProperty("DisableXamarinMapButton");
			ReportsButtonEnabled = !GlobalPetition.GetBooleanScriptProperty("DisableXamarinReportsButton");
		}

		public async Task onNewRecordClicked()
		{
			Logger.CaptureMessage("New Record button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			Logger.CaptureMessage("New Record Button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			// Opens the questions page with answers for a new, empty Subject.
			await Navigation.PushAsync(new QuestionsPage(new QuestionsViewModel(new PetitionAnswers(new Subject()), true, false)));
		}

		public async Task onMyWalklistClicked()
		{
			Logger.CaptureMessage("My Walklist button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			Logger.CaptureMessage("My Walklist button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			await Navigation.PushAsync(new WalklistPage(new WalklistViewModel()));
		}

		public async Task onMapClicked()
		{
			Logger.CaptureMessage("Map button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			// The map page is opened only when the walk list holds subjects with coordinates;
			// otherwise the user gets a toast and stays on the home screen.
			if (App.WalklistDatabase.GetSubjectMapPins().Count > 0)
			{
				// The map view model gets this page's Navigation and the global petition.
				await Navigation.PushAsync(new WalklistMapPage(new WalklistMapViewModel(Navigation, GlobalPetition)));
			}
			else
			{
				ShowToast("No addresses found.");
			}
		}

		public async Task onReportsClicked()
		{
			Logger.CaptureMessage("Reports button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			// Reports
			if (Preferences.ContainsKey("mobile_reports"))
			{
				// Reports are listed only when "mobile_reports" is already stored. A stored JSON
				// null deserializes to null, which the check below takes as no reports.
				List<string> availableReports = JsonConvert.DeserializeObject<List<string>>(Preferences.Get("mobile_reports", (string)null)); //Get the list of available reports from storage
				string[] reportsArray = availableReports?.ToArray(); //Convert the list to an array

				if (reportsArray == null || reportsArray.Length == 0)
				{
					ShowToast("No reports available");
				}
				else
				{
					// The reports array is offered with no cancel or destroy button.
					string chosenReport = await displayActionSheet("Choose Report", null, null, reportsArray);

					// A dismissed sheet gives null or an empty string, and then nothing is
					// fetched.
					if (chosenReport != null && chosenReport.Length > 0)
					{
						// The report chosen by name is fetched from the server, and its XML text
						// goes with the name to the reports page.
						string xmlReport = await GrassrootsRestClient.GetMobileReport(chosenReport);
						await Navigation.PushAsync(new ReportsPage(new ReportsViewModel(chosenReport, xmlReport)));
					}
				}
			}
			else
			{
				// When no report list is stored, the list is requested from the server and the
				// method ends without opening a sheet. The user must press Reports again once the
				// list has been stored.
				Logger.CaptureMessage("No reports found in preferences. Getting reports again.", Microsoft.Extensions.Logging.LogLevel.Information);
				await GrassrootsRestClient.GetListOfAvailableReports();
			}
		}

		public void onDiagnosticsClicked()
		{
			Logger.CaptureMessage("Diagnostics button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			// The push is not awaited, so this method returns before the page is shown.
			Navigation.PushAsync(new DiagnosticsPage(new DiagnosticsViewModel()));

		}

		public async Task onLogoutClicked()
		{
			Logger.CaptureMessage("Logout button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			String response = await displayActionSheet("Would you like to log out?", null, null, new String[] { "Yes", "No" });

			// Only an exact "Yes" logs out. "No" just logs the cancel, and a dismissed sheet
			// (null) does nothing.
			if (response != null)
			{
				if (response.Equals("Yes"))
				{
					Logger.CaptureMessage("User logged out", Microsoft.Extensions.Logging.LogLevel.Information);
					Logger.CaptureMessage("User logging out. Clearing out local database.", Microsoft.Extensions.Logging.LogLevel.Information);
					Logout();
					// Local data is cleared before the stack is popped to the root page.
					await Navigation.PopToRootAsync();
				}
				else
				{
					Logger.CaptureMessage("Logout action cancelled.", Microsoft.Extensions.Logging.LogLevel.Information);
				}
			}
		}

		public async Task onMarketingClicked()
		{
			Logger.CaptureMessage("Marketing button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			Logger.CaptureMessage("Marketing button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
			await Navigation.PushAsync(new MarketingPage(new MarketingViewModel()));
		}

		public async Task onSubjectSearchClicked()
		{
			// The try only covers building and showing the popup. The ItemSelected handler runs
			// later, so exceptions thrown inside it are not caught here.
			try
			{
				Logger.CaptureMessage("Subject Search button clicked", Microsoft.Extensions.Logging.LogLevel.Information);
				// The popup is kept in a field so the selection handler can close it and then
				// clear the reference.
				searchPopup = new ContactInfoAutofillSearchPopup(GlobalPetition, "Subject Search");
				searchPopup.ItemSelected += (subject) =>
				{
					// The picked subject opens the questions page with both flags true, unlike a
					// new record, whose second flag is false. The push is not awaited before the
					// popup closes.
					Navigation.PushAsync(new QuestionsPage(new QuestionsViewModel(new PetitionAnswers(subject), true, true)));
					searchPopup.ClosePage();
					searchPopup = null;
				};
				searchPopup.Show(true);
			}
			catch (Exception ex)
			{
				Logger.CaptureException(ex, "Encountered exception during subject search");
			}
		}

		public void Logout()
		{
			// Both local tables are emptied on the calling thread before the server logout starts.
			App.WalklistDatabase.DeleteAllSubjects();
			App.KnockstatusDatabase.DeleteAllKnockStatuses();
			// The returned task is neither awaited nor kept, so the outcome of the server logout
			// is not seen here.
			Task.Run(() => { return GrassrootsRestClient.Logout(); }); // Run in a task to avoid making this function asynchronous or locking the thread
		}

		/// <summary>
		/// Uses the first logo entry whose text contains "logo_huge". For example,
		/// ["a/logo_small.png", "b/logo_huge.png"] sets CustomLogoUrl to "b/logo_huge.png" and
		/// swaps which logo is shown. A null list or no match restores the default logo and leaves
		/// CustomLogoUrl as it was.
		/// </summary>
		public void SetCustomLogo(Petition petition)
		{
			List<string> logos = petition.GetStringArrayScriptProperty("logos");
			if (logos != null)
			{
				if (logos.Find(val => val.Contains("logo_huge")) != null)
				{
					CustomLogoUrl = logos.Find(val => val.Contains("logo_huge"));
					LogoEnabled = "false";
					CustomLogoEnabled = "true";
					return;
				}
			}
			LogoEnabled = "true";
			CustomLogoEnabled = "false";
		}

		/// <summary>
		/// A null or empty list of marketing URLs hides the button. One or more URLs shows it.
		/// </summary>
		private void SetMarketingMaterialsButton()
		{
			List<String> marketingUrlList = GlobalPetition.GetMarketingMaterialUrls();
			if (marketingUrlList != null && marketingUrlList.Count > 0)
			{
				ShowMarketingButton = "true";
			}
			else
			{
				ShowMarketingButton = "false";
			}
		}

		public Command MyWalklistCommand { get; }

		public Command MapCommand { get; }

		public Command ReportsCommand { get; }

		public Command NewRecordCommand { get; }

		public Command LogoutCommand { get; }

		public Command DiagnosticsCommand { get; }

		public Command MarketingCommand { get; }

		public Command SubjectSearchCommand { get; }

		public string LogoEnabled
		{
			get { return _logoEnabled; }
			set { SetProperty(ref _logoEnabled, value); }
		}

		public string CustomLogoEnabled
		{
			get { return _customLogoEnabled; }
			set { SetProperty(ref _customLogoEnabled, value); }
		}

		public string CustomLogoUrl
		{
			get { return _customLogoUrl; }
			set { SetProperty(ref _customLogoUrl, value); }
		}

		public string ShowMarketingButton
		{
			get { return _showMarketingButton; }
			set { SetProperty(ref _showMarketingButton, value); }
		}

		public bool NewRecordButtonEnabled
		{
			get { return newRecordButtonEnabled; }
			set { SetProperty(ref newRecordButtonEnabled, value); }
		}

		public bool ShowSubjectSearchButton
		{
			get { return subjectSearchButton; }
			set { SetProperty(ref subjectSearchButton, value); }
		}

		public bool WalklistButtonEnabled
		{
			get { return walklistButtonEnabled; }
			set { SetProperty(ref walklistButtonEnabled, value); }
		}

		public bool MapButtonEnabled
		{
			get { return mapButtonEnabled; }
			set { SetProperty(ref mapButtonEnabled, value); }
		}

		public bool ReportsButtonEnabled
		{
			get { return reportsButtonEnabled; }
			set { SetProperty(ref reportsButtonEnabled, value); }
		}
	}
}
