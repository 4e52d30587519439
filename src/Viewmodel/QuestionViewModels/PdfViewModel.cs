/*
 * Loads a form PDF from the app data directory and fills its text and checkbox fields from the
 * survey's saved answers. It exposes the filled copy through PdfStream for a viewer, and later
 * reads the viewer's edited document back into answers. Construction runs InitializePdf, then
 * OpenPdfFile, then PrefillPdf, so the filled bytes end up in SavedPdf, which PdfStream points at.
 * ValidatePdf needs PdfViewer to be set first; it matches each field name to a question Variable
 * and upserts answers. Signatures are kept as streams in global properties keyed by field name.
 */
using System.Collections;
using TalviBex.Model;
using TalviBex.Utils;
using MetroLog;
using Microsoft.Extensions.Logging;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using Syncfusion.Licensing;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Maui.PdfViewer;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class PdfViewModel : QuestionsViewModel
    {
        /// <summary>
        /// Buffer holding the current filled PDF bytes; PrefillPdf truncates and rewrites it after
        /// each field it changes.
        /// </summary>
        MemoryStream _savedPdf;
        private Stream _pdfStream;
        private PdfLoadedDocument _pdfDocument;
        private SfPdfViewer _pdfViewer;

        public PdfViewModel(PetitionAnswers SurveyAnswers) : base(null)
        {
            // SurveyAnswers must be assigned before InitializePdf, because PrefillPdf reads it
            // during construction.
            this.SurveyAnswers = SurveyAnswers;
            InitializePdf();
        }

        private void InitializePdf()
        {
            SavedPdf = new MemoryStream();
            OpenPdfFile();
        }

        private void OpenPdfFile()
        {
            string pdfPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "PetitionPdf.pdf");
            // When the file is absent nothing is loaded, and PdfStream and PdfDocument stay unset.
            if (File.Exists(pdfPath))
            {
                IsBusy = true;
                Utils.Logger.CaptureMessage("Found PDF file. Loading it in PDFViewer", LogLevel.Information);
                Stream pdfStream = new FileStream(pdfPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                // The file stream opened above is handed to the loaded document, which closes it
                // once the prefilled copy is made.
                PdfDocument = new PdfLoadedDocument(pdfStream);
                // The unmodified document is saved first, so SavedPdf holds a usable PDF even if
                // no field gets prefilled.
                PdfDocument.Save(SavedPdf);
                PdfStream = SavedPdf;
                PrefillPdf();
                PdfDocument.Close(true);
                IsBusy = false;
            }
        }

        public void PrefillPdf()
        {
            // Maps question Variable to answer. Answers whose question is not found fall under the
            // empty key, and a later answer for the same variable replaces an earlier one, so the
            // last one wins.
            Dictionary<string, QuestionAnswer> answersByVariable = new Dictionary<string, QuestionAnswer>();
            foreach (QuestionAnswer qa in this.SurveyAnswers.Answers)
            {
                Question question = GlobalPetition.Questions.Find(q => q.Id == qa.Question);
                string variable = question?.Variable ?? "";
                if (!answersByVariable.ContainsKey(variable))
                    answersByVariable.Add(variable, qa);
                else
                    answersByVariable[variable] = qa;
            }
                
            foreach (PdfField field in PdfDocument.Form.Fields)
            {
                Utils.Logger.CaptureMessage("PDF Field :" + field.Name, LogLevel.Information);
                // This is an exact type comparison, so a field whose runtime type only derives
                // from these types matches neither branch.
                if (field.GetType() == typeof(PdfLoadedTextBoxField))
                {
                    var tbField = field as PdfLoadedTextBoxField;
                    // Fields with no matching answer, or with an empty or whitespace answer, keep
                    // whatever text the file already had.
                    if (answersByVariable.ContainsKey(tbField.Name) && !string.IsNullOrWhiteSpace(answersByVariable[tbField.Name].Answer))
                    {
                        tbField.Text = answersByVariable[tbField.Name].Answer;
                        // The stream is truncated before saving so that bytes from a longer
                        // earlier save cannot trail after the new document.
                        SavedPdf.SetLength(0);
                        PdfDocument.Save(SavedPdf);
                    }
                }
                else if (field.GetType() == typeof(PdfLoadedCheckBoxField))
                {
                    var cbField = field as PdfLoadedCheckBoxField;
                    // Only the exact string "YES" ticks the box; any other answer leaves the box
                    // as it is in the file.
                    if (answersByVariable.ContainsKey(cbField.Name) && answersByVariable[cbField.Name].StringAnswer.Equals("YES"))
                    {
                        cbField.Checked = true;
                        SavedPdf.SetLength(0);
                        PdfDocument.Save(SavedPdf);
                    }
                }
            }
            // The buffer is rewound so the viewer reads the PDF from its first byte.
            SavedPdf.Position = 0;
            PdfStream = SavedPdf;
        }

        private async Task<Stream> LoadPdfFromUrl(string url)
        {
            if (DeviceHelper.IsConnected())
            {
                HttpClient client = new HttpClient();
                HttpResponseMessage response = await client.GetAsync(url);
                return await response.Content.ReadAsStreamAsync();
            }
            Utils.Logger.CaptureMessage("No network connectivity. Unable to load PDF", LogLevel.Information);
            return null;
        }

        /// <summary>
        /// Returns true when the viewer saves an empty document or every matched field passes.
        /// Returns false at the first required field left empty, or on any exception. Answers
        /// upserted before a failure stay in SurveyAnswers.
        /// </summary>
        public async Task<bool> ValidatePdf()
        {
            IsBusy = true;
            await Task.Delay(100);
            PdfViewer.Focus();
            MemoryStream savedDocument = new MemoryStream();
            PdfViewer.SaveDocument(savedDocument);
            savedDocument.Position = 0;
            if (savedDocument.Length == 0)
            {
                IsBusy = false;
                return true;
            }
            try
            {
                // The document is parsed again from the viewer's save, so field values reflect the
                // user's edits rather than PdfDocument, which was closed after prefilling.
                IEnumerator fields = new PdfLoadedDocument(savedDocument).Form.Fields.GetEnumerator();
                while (fields.MoveNext())
                {
                    var field = (PdfLoadedField)fields.Current;

                    // Fields whose name matches no question Variable are ignored entirely.
                    Question pdfQuestion = GlobalPetition.Questions.Find(q => q.Variable == field.Name);
                    if (pdfQuestion == null)
                    {
                        continue;
                    }
                    if (field is PdfLoadedTextBoxField)
                    {
                        // ReadOnly is set on this reparsed copy only; the copy is not saved or
                        // shown again here.
                        field.ReadOnly = true;
                        var tbField = field as PdfLoadedTextBoxField;
                        if (tbField.Text == null || tbField.Text.Length == 0)
                        {
                            if (!pdfQuestion.Required)
                                continue;
                            ShowToast(pdfQuestion.Title + " field is required.");
                            IsBusy = false;
                            return false;
                        }
                        else
                        {
                            //save data
                            SurveyAnswers.UpsertAnswer(new QuestionAnswer(pdfQuestion.Id, tbField.Text));
                        }
                    }
                    else if (field is PdfLoadedCheckBoxField)
                    {
                        var cbField = field as PdfLoadedCheckBoxField;
                        // The question's first answer option is used for YES and the second for
                        // NO, so this depends on their order and needs at least two options.
                        var answers = GlobalPetition.Answers.FindAll(ans => ans.Question == pdfQuestion.Id);
                        if (cbField.Checked)
                        {
                            Utils.Logger.CaptureMessage("Saving Checkbox answer YES for PDF question " + pdfQuestion.Title, LogLevel.Information);
                            SurveyAnswers.UpsertAnswer(new QuestionAnswer(pdfQuestion.Id, answers[0].Id.ToString(), "YES"));
                        }
                        else
                        {
                            Utils.Logger.CaptureMessage("Saving Checkbox answer NO for PDF question " + pdfQuestion.Title, LogLevel.Information);
                            SurveyAnswers.UpsertAnswer(new QuestionAnswer(pdfQuestion.Id, answers[1].Id.ToString(), "NO"));
                        }
                    }
                    else if (field is PdfLoadedSignatureField)
                    {
                        field.ReadOnly = true;
                        try
                        {
                            // The signature stream comes from the global property stored by
                            // AddSignature. A value that is not a MemoryStream throws on the cast
                            // and lands in the catch below.
                            MemoryStream signature = (MemoryStream)GetSignature(field.Name);

                            if (signature != null)
                            {
                                signature.Seek(0, SeekOrigin.Begin);
                                // ToArray encodes the whole buffer regardless of position.
                                string base64 = Convert.ToBase64String(signature.ToArray());
                                SurveyAnswers.UpsertAnswer(new QuestionAnswer(pdfQuestion.Id, base64) { HasValue = true });
                            }
                            else
                            {
                                if (pdfQuestion.Required)
                                {
                                    ShowToast(pdfQuestion.Title + " field is required.");
                                    IsBusy = false;
                                    return false;
                                }
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while reading a signature skips that field instead of
                            // failing the whole validation.
                            continue;
                        }
                    }
                }
                IsBusy = false;
                return true;
            }
            catch (Exception e)
            {
                // Errors outside the signature block, such as parse failures, are logged and
                // reported as a failed validation.
                IsBusy = false;
                Utils.Logger.CaptureException(e, "ValidatePdf");
                return false;
            }
        }

        /// <summary>
        /// Stores the base64 text directly as the answer; a field name that matches no question
        /// Variable is ignored.
        /// </summary>
        public void AddSignature(string fieldName, string base64Signature)
        {
            Question signatureQuestion = GlobalPetition.Questions.Find(q => q.Variable == fieldName);
            if (signatureQuestion == null)
            {
                return;
            }
            SurveyAnswers.UpsertAnswer(new QuestionAnswer(signatureQuestion.Id, base64Signature));
        }

        public void AddSignature(string fieldName, Stream stream)
        {
            // Rewinds and then stores the stream object itself, adding the key or replacing its
            // value, so ValidatePdf can later read it by field name.
            stream.Seek(0, SeekOrigin.Begin);
            if (CoreViewModel.GetGlobalProperty(fieldName) == null)
                CoreViewModel.AddGlobalProperty(fieldName, stream);
            else 
                CoreViewModel.SetGlobalProperty(fieldName, stream);
        }

        public void RemoveSignature(string fieldName)
        {
            CoreViewModel.RemoveGlobalProperty(fieldName);
        }
        public Stream GetSignature(string fieldName)
        {
            // Returns null when the property is absent or is not a Stream.
            if(CoreViewModel.GetGlobalProperty(fieldName)!=null)

            return CoreViewModel.GetGlobalProperty(fieldName) as Stream;
            return null;
        }

        public Stream PdfStream { get => _pdfStream; set => SetProperty(ref _pdfStream, value); }
        public PdfLoadedDocument PdfDocument { get => _pdfDocument; set => SetProperty(ref _pdfDocument, value); }
        public MemoryStream SavedPdf { get => _savedPdf; set => SetProperty(ref _savedPdf, value); }
        public SfPdfViewer PdfViewer { get => _pdfViewer; set => SetProperty(ref _pdfViewer, value); }
        public Color ActivityIndicatorColor { get => Constants.Colors.AppThemeColor; }
    }

}
