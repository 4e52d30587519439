/*
 * Hosts a PDF viewer for a question and links its signature form fields to signature streams kept
 * by the view model. When a document loads, each field with a stored signature gets a stamp built
 * from that stream. Opening a signature field, or selecting a stamp that matches one, opens a
 * custom signature popup in place of the viewer's own dialog. The chosen field is held in
 * signatureFormField until the popup's draw-completed callback stamps the new image and passes the
 * stream to the view model.
 */
using TalviBex.Viewmodel.QuestionViewModels;
using Microsoft.Maui.Graphics;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Syncfusion.Maui.PdfViewer;
using TalviBex.Model;
using CommunityToolkit.Maui.Views;

namespace TalviBex.View.QuestionViews;

public partial class PdfView : ContentView
{
    SignatureFormField signatureFormField;

    public PdfView(PdfViewModel pdfViewModel)
    {
        InitializeComponent();
        BindingContext = pdfViewModel;
        // This must follow InitializeComponent, which creates pdfViewer.
        pdfViewModel.PdfViewer = pdfViewer;
        
    }

    private void pdfViewer_AnnotationAdded(object sender, AnnotationEventArgs args)
    {
    }

    private void pdfViewer_DocumentLoaded(object sender, EventArgs e)
    {
        var viewModel = (PdfViewModel)BindingContext;

        foreach (var f in this.pdfViewer.FormFields.OfType<SignatureFormField>())
        {
            // Signatures are looked up by field name; a null result leaves the field unsigned.
            Stream signature = viewModel.GetSignature(f.Name);

            if(signature != null)
            {
                StampAnnotation stampAnnotation = new StampAnnotation(signature
                    , f.PageNumber
                    , new RectF(0, 0, 300, 150));
                // Naming the stamp after its field lets pdfViewer_AnnotationSelected find the
                // field again from a selected stamp.
                stampAnnotation.Name = f.Name;
                stampAnnotation.IsSignature = true;

                f.Signature = stampAnnotation;

            }

           
        }
    }

    public void pdfViewer_SignatureModalViewAppearing(object sender, FormFieldModalViewAppearingEventArgs e)
    {
        // Cancelling stops the viewer from showing its built-in signature dialog.
        e.Cancel = true;

        // The field is stored here because Signature_SignatureDrawCompleted runs later, from the
        // popup, and has no other way to know which field to sign.
        signatureFormField = e.FormField as SignatureFormField;

        var viewModel = (PdfViewModel)BindingContext;

        var answer = viewModel.SurveyAnswers.Answers
                .Select(a => new
                {
                    a = a,
                    question = viewModel.Questions.FirstOrDefault(x => x.Id == a.Question)
                }).Where(a => a.question?.Variable == signatureFormField.Name).Select(a => a.a).FirstOrDefault();

        ShowCustomDialog(null);
    }

    private async void Signature_SignatureDrawCompleted(ImageSource signatureImage)
    {
        pdfViewer.Focus();

        var viewModel = (PdfViewModel)BindingContext;

        // The same opened stream feeds both the new stamp and the view model's stored signature.
        var stream = await ((StreamImageSource)signatureImage).Stream.Invoke(System.Threading.CancellationToken.None);

        signatureFormField.Signature = null;

        StampAnnotation stampAnnotation = new StampAnnotation(stream
            , signatureFormField.PageNumber
            , new RectF(0, 0, 300, 150));
        stampAnnotation.Name = signatureFormField.Name;
        stampAnnotation.IsSignature = true;

        signatureFormField.Signature = stampAnnotation;

        viewModel.AddSignature(signatureFormField.Name, stream);
    }

    private async void ShowCustomDialog(Stream stream)
    {
        var popup = new TalviBex.CustomControls.SignaturePopup(stream);
        // Handlers are attached to each new popup instance, so each opening gets its own
        // subscriptions.
        popup.SignatureDrawCompleted += Signature_SignatureDrawCompleted;
        popup.CancelSignature += Signature_CancelSignature;

        await Microsoft.Maui.Controls.Application.Current.MainPage.ShowPopupAsync(popup, CancellationToken.None);
    }

    private void Signature_CancelSignature()
    {
        // Focus returns to the viewer whether the signature was drawn or cancelled.
        pdfViewer.Focus();
    }

    private void pdfViewer_AnnotationSelected(object sender, AnnotationEventArgs e)
    {

        var viewModel = (PdfViewModel)BindingContext;

        if(e.Annotation is StampAnnotation)
        {
            // A stamp is tied to a signature field only by matching names.
            this.signatureFormField = this.pdfViewer.FormFields.FirstOrDefault(x =>
            {
                SignatureFormField? field = x as SignatureFormField;

                if (field == null)
                {
                    return false;
                }

                return field.Name == e.Annotation.Name;

            }) as SignatureFormField;

            // A stamp that belongs to no signature field has nowhere to take a new signature.
            if (this.signatureFormField != null)
            {
                ShowCustomDialog(null);
            }

        }

        
    }
}
