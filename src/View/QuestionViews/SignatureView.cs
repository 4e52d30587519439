/*
 * Connects a signature drawing control to its view model: the view model receives the control, a
 * delegate set on binding-context change turns the drawing into PNG bytes, and finished strokes
 * set HasSignature.
 */
namespace TalviBex.View.QuestionViews;
using TalviBex.Utils;
using TalviBex.Viewmodel.QuestionViewModels;
using Microsoft.Maui.Graphics.Platform;

public partial class SignatureView
{
    public SignatureView(SignatureViewModel signatureViewModel)
    {
        this.InitializeComponent();
        // The container is handed over before BindingContext is set, so the view model already
        // holds it when OnBindingContextChanged runs.
        signatureViewModel.SignatureContainer = this.SignatureContainer;
        this.BindingContext = signatureViewModel;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        ((SignatureViewModel)this.BindingContext).SignatureFromStream = () =>
        {
            // A null result from ToImageSource passes through the cast and makes the delegate
            // return null.
            var streamImageSource = (StreamImageSource)this.SignatureContainer.ToImageSource();
            if (streamImageSource != null)
            {
                using var source = streamImageSource.Stream(CancellationToken.None).Result;
                using var image = PlatformImage.FromStream(source, Microsoft.Maui.Graphics.ImageFormat.Png);
                using var stream = new MemoryStream();
                image.Save(stream, Microsoft.Maui.Graphics.ImageFormat.Png);
                // Rewinding after Save lets ReadFully read the PNG from its start.
                stream.Position = 0;
                return ImageUtils.ReadFully(stream).Result;
            }
            else
            {
                return null;
            }
        };
    }

    private void SignatureContainer_DrawCompleted(object sender, EventArgs e)
    {
        ((SignatureViewModel)this.BindingContext).HasSignature = true;
    }
}
