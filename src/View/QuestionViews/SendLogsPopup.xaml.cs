/*
 * A Syncfusion popup that binds to itself and collects an email subject and body for sending log
 * files. The two text-changed handlers enable sending only when both fields hold non-whitespace
 * text. OkPage zips the Logs folder under the logger's path, emails it, and reports the outcome
 * through the Ok event, while Cancel only closes the popup.
 */
using TalviBex.Model;
using TalviBex.Utils;
using System.Threading.Tasks;
using System.Windows.Input;
using Syncfusion.Maui.Popup;
using TalviBex.CustomControls;

namespace TalviBex.View.QuestionViews;
public partial class SendLogsPopup : SfPopup
{
    private readonly Petition petition;
    private bool isSendLog;
    private bool canSendLog;
    private string popupTitle;
    /// <summary>
    /// The device time is captured when the popup is constructed, so the subject starts non-empty.
    /// </summary>
    private string subject = $"Send log files {DeviceHelper.GetDeviceTime()}";
    private string messageBody;

    /// <summary>
    /// Raised with the zip-and-email result. It is not raised on cancel, and OkPage does not close
    /// the popup itself.
    /// </summary>
    public event Action<bool> Ok;
    public bool IsSendLog { get => isSendLog; set { isSendLog = value; OnPropertyChanged(nameof(IsSendLog)); } }
    public bool CanSendLog { get => canSendLog; set { canSendLog = value; OnPropertyChanged(nameof(CanSendLog)); } }
    public string PopupTitle { get => popupTitle; set { popupTitle = value; OnPropertyChanged(nameof(PopupTitle)); } }
    public string Subject { get => subject; set { subject = value; OnPropertyChanged(nameof(Subject)); } }
    public string MessageBody { get => messageBody; set { messageBody = value; OnPropertyChanged(nameof(MessageBody)); } }

    public ICommand CancelCommand { get; }
    public ICommand OkCommand { get; }

    public SendLogsPopup(Petition petition)
    {
        this.petition = petition;
        CancelCommand = new Command(async () => await ClosePage());
        OkCommand = new Command(async () => await OkPage());
        PopupTitle = "Send log files via email";
        InitializeComponent();
        // This is set after InitializeComponent so that XAML bindings resolve against this
        // instance's properties.
        BindingContext = this;
    }
    public async Task ClosePage()
    {
        IsOpen = false;
    }
    public async Task OkPage()
    {
        IsSendLog = true;
        CanSendLog = !CanSendLog;
        // Yields for 100 ms so the busy state set above can update before the long zip-and-email
        // call.
        await Task.Delay(100);

        var logPath = Logger.LogFilePath();
        var directory = Path.Combine(logPath, "Logs");
        // Logs is the source folder, and Zips is where the archive is built before sending.
        var temporaryDirectory = Path.Combine(logPath, "Zips");

        bool isSendSucessful = await EmailService.ZipAndEmailLogsAsync(directory, temporaryDirectory, Subject, messageBody);

        // The busy flag is cleared before Ok fires, so handlers see the popup as idle.
        IsSendLog = false;
        Ok?.Invoke(isSendSucessful);
    }

    private void MessageBody_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Each handler tests the new text of its own field against the other field's current
        // value. For example, typing a body of "hi" with the default subject enables sending.
        CanSendLog = !string.IsNullOrWhiteSpace(e.NewTextValue) && !string.IsNullOrWhiteSpace(Subject);
    }

    private void Subject_TextChanged(object sender, TextChangedEventArgs e)
    {
        CanSendLog = !string.IsNullOrWhiteSpace(e.NewTextValue) && !string.IsNullOrWhiteSpace(MessageBody);
    }


}
