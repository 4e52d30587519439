/*
 * Manages a signature question that either shows a previously saved signature image or lets the
 * user draw a new one. WriteSignature and NotWriteSignature are always kept opposite and select
 * the mode. The view supplies SignatureContainer, SignatureFromStream and HasSignature.
 * SetSignature reads the drawn bytes and upserts them as base64.
 */
using TalviBex.Model;
using Syncfusion.Maui.SignaturePad;
using Logger = TalviBex.Utils.Logger;
using Window = Microsoft.Maui.Controls.Window;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class SignatureViewModel : QuestionsViewModel
    {
        private Question signatureQuestion;
        private bool _write_signature;
        private bool _not_write_signature;
        private string _questionText;
        
        public SfSignaturePad SignatureContainer { get; set; }
        public Command NewSigCommand { get; set; }
        public ImageSource CurrentSignature { get; set; }
        public bool HasSignature { get; set; }
        public bool WriteSignature
        {
            get => _write_signature;
            set => SetProperty(ref _write_signature, value);
        }
        public bool NotWriteSignature
        {
            get => _not_write_signature;
            set => SetProperty(ref _not_write_signature, value);
        }

        /// <summary>
        /// Set by the view to return the pad's image bytes; it must be set before SetSignature runs
        /// in drawing mode.
        /// </summary>
        public Func<byte[]> SignatureFromStream { get; set; }

        public byte[] Signature { get; set; }

        public SignatureViewModel(Question question, PetitionAnswers SurveyAnswers) : base(null)
        {
            NewSigCommand = new Command(() =>
            {
                onNewSigCommand();
            });
            signatureQuestion = question;
            this.SurveyAnswers = SurveyAnswers;
            QuestionText = GetQuestionText(question);
            var previousAnswer = this.SurveyAnswers.Answers.FirstOrDefault(f => f.Question == signatureQuestion.Id);
            // A stored non-blank answer switches to showing the saved image; a blank answer or no
            // answer starts in drawing mode.
            if (previousAnswer != null)
            {
                if (!string.IsNullOrWhiteSpace(previousAnswer.Answer))
                {
                    var imageBytes = Convert.FromBase64String(previousAnswer.Answer);
                    CurrentSignature = ImageSource.FromStream(() => new MemoryStream(imageBytes));
                    NotWriteSignature = true;
                    WriteSignature = !NotWriteSignature;
                }
                else
                {
                    WriteSignature = true;
                    NotWriteSignature = !WriteSignature;
                }
            }
            else
            {
                WriteSignature = true;
                NotWriteSignature = !WriteSignature;
            }
        }

        public bool ValidateAndSave()
        {
            return SetSignature();
        }

        private void onNewSigCommand()
        {
            // Clears the pad and returns to drawing mode; SignatureContainer must already be set
            // by the view.
            this.SignatureContainer.Clear();
            HasSignature = false;
            WriteSignature = true;
            NotWriteSignature = !WriteSignature;
        }

        public bool SetSignature()
        {
            // In stored-image mode nothing is re-saved and the existing answer stays as it is.
            if (!NotWriteSignature)
            {
                // The bytes are read even when nothing was drawn, but they are upserted only when
                // HasSignature is true.
                Signature = SignatureFromStream();
                if (signatureQuestion.Required && !HasSignature)
                {
                    ShowToast(signatureQuestion.Title + " is a required field.");
                    return false;
                }
                else if (HasSignature)
                {
                    Logger.CaptureMessage("Saving signature to PetitionAnswers for question " + signatureQuestion.Id,
                        Microsoft.Extensions.Logging.LogLevel.Information);
                    SurveyAnswers.UpsertAnswer(new QuestionAnswer(signatureQuestion.Id, Convert.ToBase64String(Signature)){HasValue = true});
                }

                return true;
            }
            return true;
        }

        public string QuestionText
        {
            get => _questionText;
            set => SetProperty(ref _questionText, value);
        }
    }
}
