/*
 * Modal page that hosts a signature pad bound to the given view model; the cancel button closes
 * the modal, and any exception from popping is caught and ignored.
 */
using CommunityToolkit.Maui.Camera;
using TalviBex.Controls;
using TalviBex.Data.Local;
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.Viewmodel.QuestionViewModels;
using Syncfusion.Maui.SignaturePad;

namespace TalviBex.View;

public partial class SignaturePage : ContentPage
{
    public SfSignaturePad pad;
    public SignaturePage(SignatureViewModel sigPadViewModel)
    {
        InitializeComponent();
        BindingContext = sigPadViewModel;
    }

    private async void OnCancelButtonClicked(object sender, EventArgs e)
    {
        try
        {
            await Navigation.PopModalAsync();
        }
        catch (Exception exception)
        {
        }
    }
}
