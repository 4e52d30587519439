/*
 * Runs a chat screen for one phone number. It starts from an already fetched message list and the
 * number. Typed text is sent with GrassrootsRestClient.SendTextMessage, and the thread is reloaded
 * with GetTextMessages. The input can also be filled from predefined messages kept in a script
 * property as "||"-separated text. A successful send appends a local copy of the message and then
 * reloads, and the reload replaces the Messages collection with the server's list. The
 * predefined-messages button is shown only when that script property exists.
 */
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.View;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
    public class TextMessagePopupViewModel : CoreViewModel
    {
        private ObservableRangeCollection<TextMessage>? _messages;

        /// <summary>
        /// The thread's phone number; it is the page title and the recipient of every send and
        /// fetch request.
        /// </summary>
        private string SubjectNumber = "";
        public INavigation? Navigation;

        private bool messageBoxIsEnabled;

        private string _enteredMessage="";

        private Color _navigationBarBackgroundColor = Constants.Colors.AppThemeColor;
        private string _navigationBarTitle="";

        private bool _showPredefinedMessages = false;

        // This constructor will be invoked from the calling viewmodel.
        public TextMessagePopupViewModel(List<TextMessage> Messages, string subjectNumber)
        {
            // Copies the caller's list into an observable collection so that later Add calls
            // update the bound view.
            this.Messages = new ObservableRangeCollection<TextMessage>(Messages);
            
            this.SendMessageCommand = new Command(() => SendMessageClicked());
            this.BackButtonCommand = new Command(() => BackButtonClicked());
            this.PreDefinedMessageCommand = new Command(() => PreDefinedMessageClicked());
            this.RefreshButtonCommand = new Command(() => RefreshChat());
            this.OnMessagesTapped = new Command(() => HideSoftKeyboard());

            this.SubjectNumber = subjectNumber;

            this.NavigationBarTitle = SubjectNumber;
            this.NavigationBarBackgroundColor = GlobalPetition.GetAppThemeColor();

            // Any non-null value shows the button, including an empty string, which then produces
            // no choices because Split drops empty entries.
            if (GlobalPetition.GetStringScriptProperty(Constants.Properties.TextPredefined) != null)
            {
                this.ShowPredefinedMessages = true;
            }
            this.MessageBoxIsEnabled = true;

        }

        public ObservableRangeCollection<TextMessage>? Messages
        {
            get => _messages;
            set => SetProperty(ref _messages, value, propertyName: nameof(Messages));
        }

        /// <summary>
        /// Sets the bound flag to false and immediately back to true, so the only effect is two
        /// change notifications to the message box binding; the value ends true.
        /// </summary>
        private void HideSoftKeyboard()
        {
            this.MessageBoxIsEnabled = false;
            this.MessageBoxIsEnabled = true;
        }

        private async void SendMessageClicked()
        {
            IsBusy = true;

            // Only a zero-length string is rejected; text made only of spaces is sent.
            if (EnteredMessage.Length == 0)
            {
                ShowToast("Please enter a message");
                IsBusy = false;
                return;
            }

            ChatMessageRequest request = new ChatMessageRequest(GlobalPetition.Id, SubjectNumber, EnteredMessage);
            string response = await GrassrootsRestClient.SendTextMessage(request);

            // Any non-empty response counts as success; its content is not inspected.
            if (response != null && response.Length > 0)
            {
                Logger.CaptureMessage("Message send successfully. Refreshing chat message list", LogLevel.Information);

                // The culture is fixed, so the local copy's timestamp uses the month/day/year
                // 24-hour format whatever the device locale is. The refresh that follows replaces
                // this copy with the server's list if the fetch succeeds.
                TextMessage message = new TextMessage("", "", "", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.GetCultureInfo("en-US")), "", EnteredMessage, "sent");
                message.IsSentFromServer = true;
                Messages.Add(message);
                // RefreshChat is async void and is not awaited, so the input below is cleared
                // while the reload may still be running.
                RefreshChat();
            } else
            {
                Logger.CaptureMessage("Message failed. Network error.", LogLevel.Information);
                ShowToast("Error: Check network connection.");
            }
            // The input is cleared after failures too, so a message that failed to send must be
            // retyped.
            EnteredMessage = "";

            IsBusy = false;
        }

        private async void PreDefinedMessageClicked()
        {
            string? allPredefinedMessages = GlobalPetition.GetStringScriptProperty(Constants.Properties.TextPredefined);

            // "Yes||No||||Later" splits into three choices, Yes, No and Later, because the empty
            // piece between the two doubled separators is dropped.
            string[] predefinedMessages = allPredefinedMessages.Split(new string[] { "||" },StringSplitOptions.RemoveEmptyEntries);

            if (predefinedMessages != null && predefinedMessages.Length != 0)
            {
                // A dismissed sheet returns null and leaves the current input untouched.
                string selectedMessage = await displayActionSheet("Choose a message", null, null, predefinedMessages);

                if (selectedMessage != null)
                {
                    EnteredMessage = selectedMessage;
                }
            }
        }

        private void BackButtonClicked()
        {
            // PopAsync is not awaited, so navigation errors are not observed here.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Fetching reuses the send request type with an empty message body. On failure the
        /// existing list stays on screen; on success the messages are preprocessed for this number
        /// before they replace the collection.
        /// </summary>
        private async void RefreshChat()
        {
            IsBusy = true;
            ChatMessageRequest newTextMessageRequest = new ChatMessageRequest(GlobalPetition.Id, SubjectNumber, "");
            
            TextMessages textMessages = await GrassrootsRestClient.GetTextMessages(newTextMessageRequest);

            if (textMessages != null)
            {
                textMessages.PreprocessMessages(SubjectNumber);
                Messages = new ObservableRangeCollection<TextMessage>(textMessages.Messages);
            }
            else
            {
                ShowToast("Error: Check network connection.");
            }

            IsBusy = false;
        }

        public ICommand SendMessageCommand { get; }
        public ICommand PreDefinedMessageCommand { get; }
        public ICommand RefreshButtonCommand { get; }

        public ICommand OnMessagesTapped { get; }

        public ICommand BackButtonCommand { get; }

        public bool MessageBoxIsEnabled
        {
            get { return messageBoxIsEnabled; }

            set => SetProperty(ref messageBoxIsEnabled, value, propertyName: nameof(MessageBoxIsEnabled));
        }

        public string EnteredMessage
        {
            get { return _enteredMessage; }

            set => SetProperty(ref _enteredMessage, value, propertyName: nameof(EnteredMessage));
        }

        public Color NavigationBarBackgroundColor
        {
            get { return _navigationBarBackgroundColor; }

            set => SetProperty(ref _navigationBarBackgroundColor, value, propertyName: nameof(NavigationBarBackgroundColor));
        }

        public string NavigationBarTitle
        {
            get { return _navigationBarTitle; }

            set => SetProperty(ref _navigationBarTitle, value, propertyName: nameof(NavigationBarTitle));
        }

        public bool ShowPredefinedMessages
        {
            get { return _showPredefinedMessages; }

            set => SetProperty(ref _showPredefinedMessages, value, propertyName: nameof(ShowPredefinedMessages));
        }
    }
}
