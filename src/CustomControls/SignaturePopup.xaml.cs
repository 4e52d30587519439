/*
 * A popup that gathers a drawn signature and hands it to subscribers. The OK button is enabled
 * only while the pad can yield an image: set from the constructor stream, rechecked after each
 * stroke, and turned off by Clear. OK raises SignatureDrawCompleted with the pad's image, Cancel
 * raises CancelSignature, and both then close the popup.
 */
using CommunityToolkit.Maui.Views;
using Syncfusion.Maui.SignaturePad;

namespace TalviBex.CustomControls;

public partial class SignaturePopup : Popup
{
    public delegate void SignatureDelegate(ImageSource signature);

    public delegate void CancelSignatureDelegate();

    public event SignatureDelegate SignatureDrawCompleted;
    public event CancelSignatureDelegate CancelSignature;

    public SignaturePopup(Stream stream)
    {
        InitializeComponent();

        // Only whether the stream is null is used here, to set OK's starting state.
        this.ok_Button.IsEnabled = stream != null;
        this.ok_Button.TextColor = stream != null ? Colors.Black : Colors.LightGray;
    }

    private void SignatureContainer_DrawCompleted(object sender, EventArgs e)
    {
        this.ok_Button.IsEnabled = SignatureContainer.ToImageSource() != null;
        this.ok_Button.TextColor = SignatureContainer.ToImageSource() != null ? Colors.Black : Colors.LightGray;
    }

    void Cancel_Clicked(System.Object sender, System.EventArgs e)
    {
        this.CancelSignature?.Invoke();
        this.Close();
    }

    void OK_Clicked(System.Object sender, System.EventArgs e)
    {
        // Subscribers get the image before the popup closes.
        this.SignatureDrawCompleted?.Invoke(SignatureContainer.ToImageSource());
        this.Close();
    }

    private void Clear_Clicked(object sender, EventArgs e)
    {
        SignatureContainer.Clear();

        this.ok_Button.IsEnabled = false;
        this.ok_Button.TextColor = Colors.LightGray;
    }
}
