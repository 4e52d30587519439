/*
 * Shows the subjects at one walklist address, and apartment when present, and acts on them. The
 * actions are starting a survey, recording a knock status for one subject or for every uncanvassed
 * subject in the household, reloading from the local database, and opening a text thread. A knock
 * updates the subject object, the address shared with the filter, the WalklistDatabase row and
 * then the server through GrassrootsRestClient.KnockEvent; afterwards Subjects is rebuilt from the
 * address. Each assignment to Subjects recomputes the household button's visibility and enabled
 * state. Returning has the filter refresh this address before the page is popped.
 */
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using MvvmHelpers;
using System.Collections.Generic;
using System;
using Microsoft.Maui.Controls.Shapes;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;

namespace TalviBex.Viewmodel
{
    public class WalklistDetailsViewModel : CoreViewModel
    {
        /// <summary>
        /// The list view model that opened this page; it is asked to refresh this address when the
        /// user returns.
        /// </summary>
        private readonly WalklistFilterViewModel filter;
        private ObservableRangeCollection<Subject> subjects;
        private bool _show_household_status_button = false;
        private bool _enable_household_status_button = false;
        public INavigation Navigation;

        private bool _isRefreshing;

        /// <summary>
        /// Shared with the filter; SetSubjectStatus changes its Subjects list, which then becomes
        /// the source for rebuilding the display.
        /// </summary>
        private readonly WalklistFilterViewModel.WalklistAddress address;
        /// <summary>
        /// Together with currentApartment and the first subject's location, this is the key for
        /// reloading subjects from the database.
        /// </summary>
        private string currentAddress = "";
        private string currentApartment = "";

        private string _retun_to_walklist_button_text = "RETURN TO WALKLIST";

        /// <summary>
        /// Kept as the text "True" or "False" rather than a bool; SetupSendTextButton sets it.
        /// </summary>
        private string _isTextingEnabled = "False";
        public WalklistDetailsViewModel(WalklistFilterViewModel filter, WalklistFilterViewModel.WalklistAddress address, bool from_location = false)
        {
            this.filter = filter;
            this.address = address;
            this.Subjects = new ObservableRangeCollection<Subject>(address.Subjects);
            this.Title = address.IsApartment ? address.Address + ", " + address.Apartment : address.Address;

            this.currentAddress = address.Address;
            this.currentApartment = address.Apartment;

            this.ReturnToWalklistCommand = new Command(() => OnReturnToWalklistButtonCLicked());

            this.SetupSendTextButton();

            // Only the button text changes; the return command behaves the same either way.
            if (from_location)
            {
                this._retun_to_walklist_button_text = "RETURN TO LOCATION LIST";
            }
        }

        public ObservableRangeCollection<Subject> Subjects
        {
            get => subjects;
            set
            {
                SetProperty(ref subjects, value, propertyName: nameof(Subjects));
                // Shown only for more than one subject. If three subjects have one uncanvassed,
                // the button is shown and enabled; if all three are canvassed, it is shown but
                // disabled. With one subject it is hidden, and the enabled flag keeps its previous
                // value.
                ShowHouseholdStatusButton = value != null && value.Count > 1;
                if (ShowHouseholdStatusButton)
                {
                    bool hasNoncanvassedSubject = false;
                    foreach (Subject subject in subjects)
                    {
                        if (!subject.IsCanvassed)
                        {
                            hasNoncanvassedSubject = true;
                        }
                    }
                    EnableHouseholdStatusButton = hasNoncanvassedSubject;
                }
            }
        }

        public bool ShowHouseholdStatusButton
        {
            get => _show_household_status_button;
            set => SetProperty(ref _show_household_status_button, value, propertyName: nameof(ShowHouseholdStatusButton));
        }

        public bool EnableHouseholdStatusButton
        {
            get => _enable_household_status_button;
            set => SetProperty(ref _enable_household_status_button, value, propertyName: nameof(EnableHouseholdStatusButton));

        }


        public string ReturnToWalklistButtonText
        {
            get => _retun_to_walklist_button_text;
            set => SetProperty(ref _retun_to_walklist_button_text, value, propertyName: nameof(ReturnToWalklistButtonText));
        }

        /// <summary>
        /// Prepares a concent form and survey based on the subject information given a user clicks on the
        /// "Conduct survey" or "Start survey" button.
        /// </summary>
        /// <param name="subject">A selected subject (based on the list).</param>
        public void startSurvey(Subject subject)
        {
            Logger.CaptureMessage("Starting survey for subject with Hid " + subject.Hid.ToString(), LogLevel.Information);
            // PushAsync is not awaited; the survey page gets a fresh QuestionsViewModel built
            // around this subject's answers.
            Navigation.PushAsync(new QuestionsPage(new QuestionsViewModel(new PetitionAnswers(subject), true, false)));
        }
        public async void knockSubject(Subject subject)
        {
            var my_petition = (Petition) CoreViewModel.GetGlobalProperty("petition");
            var availableKnockStatuses = my_petition.KnockStatuses;

            Logger.CaptureMessage("Displaying KnockStatus selection dialog to canvasser", LogLevel.Information);
            // The offered names come from GetAvailableKnockStatuses, but the lookup below searches
            // KnockStatuses by Name and takes the first match, so each offered name must also
            // exist there.
            string selectedStatus = await displayActionSheet("Select KnockStatus", "Cancel", null, my_petition.GetAvailableKnockStatuses().ToArray());
            if (selectedStatus == null || selectedStatus.Equals("Cancel"))
            {
                Logger.CaptureMessage("Canvasser cancelled knockstatus popup.", LogLevel.Information);
                return;
            }
            else
            {
                Logger.CaptureMessage("Canvasser selected status :" + selectedStatus, LogLevel.Information);
                // Find the Id of the Knock Status that the canvasser selected.
                KnockStatus knockStatusFound =  availableKnockStatuses.Find(status => status.Name == selectedStatus);
                Logger.CaptureMessage("Updated subject knock status with HID " + subject.Hid.ToString(), LogLevel.Information);
                // The subject stores the status as its LocalId in text form.
                subject.Status = knockStatusFound.LocalId.ToString();
                this.address.SetSubjectStatus(subject.Id.Value, knockStatusFound);
                Logger.CaptureMessage("Subject status updated in the database", LogLevel.Information);
                // The database is written before the network call, and the call's result is not
                // checked, so the local status stands whatever the server does.
                App.WalklistDatabase.UpdateSubject(subject);

                Logger.CaptureMessage("Sending Knock API call", LogLevel.Information);
                await GrassrootsRestClient.KnockEvent(subject);

                // Rebuilding from the address re-runs the Subjects setter, so the household
                // button's enabled state reflects the new status.
                this.Subjects = new ObservableRangeCollection<Subject>(this.address.Subjects);
            }
        }

        public async void knockHoushold()
        {
            // When canvasser selects Knock Household status, we find all UNCANVASSED subjects and set their status to the selected KnockStatus
            var my_petition = (Petition)CoreViewModel.GetGlobalProperty("petition");
            var availableKnockStatuses = my_petition.KnockStatuses;

            Logger.CaptureMessage("Displaying KnockStatus selection dialog to canvasser", LogLevel.Information);
            string selectedStatus = await displayActionSheet("Select KnockStatus", "Cancel", null, my_petition.GetAvailableKnockStatuses().ToArray());
            if (selectedStatus == null || selectedStatus.Equals("Cancel"))
            {
                Logger.CaptureMessage("Canvasser cancelled knockstatus popup (household).", LogLevel.Information);
                return;
            }
            else
            {
                Logger.CaptureMessage("Canvasser selected household status :" + selectedStatus, LogLevel.Information);
                // Find the Id of the Knock Status that the canvasser selected.
                KnockStatus knockStatusFound = availableKnockStatuses.Find(status => status.Name == selectedStatus);

                List<Subject> subjectsNotCanvassed = new List<Subject>();
                
                // Since the consent form is not completed, we simulate knock subject for all the uncanvassed subjects.
                foreach (Subject subject in subjects)
                {
                    if (subject.IsNotCanvassed)
                    {
                        Logger.CaptureMessage("Updated subject knock status with HID " + subject.Hid.ToString(), LogLevel.Information);
                        subject.Status = knockStatusFound.LocalId.ToString();
                        this.address.SetSubjectStatus(subject.Id.Value, knockStatusFound);
                        Logger.CaptureMessage("Subject status updated in the database", LogLevel.Information);
                        App.WalklistDatabase.UpdateSubject(subject);
                        subjectsNotCanvassed.Add(subject);
                    }
                }
                Logger.CaptureMessage("Sending Knock API call", LogLevel.Information);
                // The list is sent even when it is empty, which happens if every subject was
                // already canvassed.
                await GrassrootsRestClient.KnockEvent(subjectsNotCanvassed);

                this.Subjects = new ObservableRangeCollection<Subject>(this.address.Subjects);
            }
        }

        private void OnReturnToWalklistButtonCLicked()
        {
            // The filter is refreshed before the pop, so the walklist behind this page shows any
            // status changes made here.
            this.filter.RefreshAddress(address);
            this.Navigation.PopAsync();
        }

        //To determine whether pull-to-refresh has been initiated
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                SetProperty(ref _isRefreshing, value, propertyName: nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// A new Command is created on each read. RefreshSubjects is synchronous, so IsRefreshing
        /// becomes true and then false within a single execution.
        /// </summary>
        public ICommand RefreshCommand =>
            new Command(() =>
            {
                IsRefreshing = true;
                this.RefreshSubjects();
                IsRefreshing = false;
            });

        public void RefreshSubjects()
        {
            string location = "";
            try
            {
                // An empty subject list throws here; the exception is swallowed and the lookup
                // continues with an empty location.
                location = this.address.Subjects[0].Location;
            } catch(Exception)
            { 
            }
            // The result fully replaces the displayed list and re-runs the household button logic
            // through the setter.
            this.Subjects = new ObservableRangeCollection<Subject>(App.WalklistDatabase.GetSubjectsAtAddress(currentAddress, currentApartment, location));
        }

        public void ShowSubjectCanvassedError()
        {
            this.ShowToast("Subject is already canvassed");
        }

        public ICommand ReturnToWalklistCommand { get; }

        /// <summary>
        /// Lets the canvasser pick one of the subject's numbers, fetches that thread, then opens the
        /// chat page. Dismissing the sheet, picking an empty entry or a failed fetch opens nothing.
        /// </summary>
        public async void OpenTextMessagePopup(Subject subject)
        {
            // The phone list is fetched again for each check and for the sheet, so
            // GetAvailablePhoneNumbers runs up to three times.
            if (subject.GetAvailablePhoneNumbers() == null || subject.GetAvailablePhoneNumbers().Count == 0)
            {
                ShowToast("No phone numbers found");
            }
            else
            {
                string textFromAutoSelectNumber = GlobalPetition.GetStringScriptProperty(Constants.Properties.TextFromNumber);
                    string chosenNumber = await displayActionSheet("Choose a number:", null, null, subject.GetAvailablePhoneNumbers().ToArray());
                    if (chosenNumber != null && !chosenNumber.Equals(""))
                    {
                        Logger.CaptureMessage("Chosen number for Text messaging : " + chosenNumber, LogLevel.Information);
                        ChatMessageRequest request = new ChatMessageRequest(GlobalPetition.Id, chosenNumber, "");
                        TextMessages textMessages = await GrassrootsRestClient.GetTextMessages(request);
                        if (textMessages == null)
                        {
                            ShowToast("Error: Check network connection.");
                            return;
                        }

                        // Messages are preprocessed with the chosen number, the same step the chat
                        // page applies on each reload, before the page is built with that list and
                        // number.
                        textMessages.PreprocessMessages(chosenNumber);
                        await Navigation.PushAsync(new TextMessagePopup(new TextMessagePopupViewModel(textMessages.Messages, chosenNumber)));
                    }

            }

        }

        /// <summary>
        /// Texting is enabled exactly when the TextFromNumber script property is a non-empty
        /// string; null and "" both disable it.
        /// </summary>
        private void SetupSendTextButton()
        {
            string textFromAutoSelectNumber = GlobalPetition.GetStringScriptProperty(Constants.Properties.TextFromNumber);
            if (textFromAutoSelectNumber != null && textFromAutoSelectNumber.Length > 0)
            {
                IsTextingEnabled = "True";
            } else
            {
                IsTextingEnabled = "False";
            }
        }

        public string IsTextingEnabled
        {
            get { return _isTextingEnabled; }
            set => SetProperty(ref _isTextingEnabled, value, propertyName: nameof(IsTextingEnabled));
        }
    }
}
