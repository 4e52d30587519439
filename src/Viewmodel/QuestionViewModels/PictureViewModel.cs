/*
 * Holds the state of one picture question: its text, the camera and flash icon names, the selected
 * camera and the image currently shown. The constructor restores a previous answer by decoding its
 * base64 into an image source, and SavePictureAnswer does the reverse, encoding a picture stream
 * as base64 and upserting it into SurveyAnswers.
 */
using CommunityToolkit.Maui.Core;
using TalviBex.Model;
using TalviBex.Utils;
using Syncfusion.Maui.PdfViewer;

namespace TalviBex.Viewmodel.QuestionViewModels
{
    public class PictureViewModel : QuestionsViewModel
    {
        public Question pictureQuestion;
        private string _questionText;
        private ImageSource _photoSource = "";
        private string _flash = "flash_off.png";
        private string _camera = "camera_a.png";
        private bool _is_camera;
        public bool IsFrontCamera { get; set; }

        private CameraInfo selectedCamera;
        private ImageSource _current_image_source;

        public PictureViewModel(Question pictureQuestion, PetitionAnswers SurveyAnswers) : base(null)
        {
            this.pictureQuestion = pictureQuestion;
            this.SurveyAnswers = SurveyAnswers;
            QuestionText = GetQuestionText(pictureQuestion);
            var previousAnswer = this.SurveyAnswers.Answers.FirstOrDefault(f => f.Question == pictureQuestion.Id);
            // Whitespace-only answers are treated as no picture; FromBase64String throws if the
            // stored text is not valid base64.
            if (previousAnswer != null && !string.IsNullOrWhiteSpace(previousAnswer.Answer))
            {
                var imageBytes = Convert.FromBase64String(previousAnswer.Answer);
                // Each load of the image gets a new stream over the saved bytes.
                CurrentImageSource = ImageSource.FromStream(() => new MemoryStream(imageBytes));
            }
        }

        private async void OnPictureButtonClicked()
        {

        }
        
        /// <summary>
        /// Copies from the stream's current position, so a caller that has already read it must
        /// rewind first.
        /// </summary>
        public void SavePictureAnswer(Stream picture)
        {
            var questionAnswer = new QuestionAnswer(pictureQuestion.Id);
            MemoryStream ms = new MemoryStream();
            picture.CopyTo(ms);
            questionAnswer.Answer = Convert.ToBase64String(ms.ToArray());
            SurveyAnswers.UpsertAnswer(questionAnswer);
            ms.Dispose();
        }
        
        private bool IsPictureFrameEnabled()
        {
            return GlobalPetition.GetBooleanScriptProperty(Constants.Properties.EnablePictureFrame);
        }
        
        /// <summary>
        /// Needs a seekable stream, since Position is set on it. Both the copy and the original are
        /// left at position zero, so either can be read again from the start.
        /// </summary>
        public async Task<Stream> CloneStreamAsync(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException(nameof(inputStream));
            }

            if (!inputStream.CanRead)
            {
                throw new NotSupportedException("The input stream is not readable.");
            }

            var memoryStream = new MemoryStream();
            inputStream.Position = 0; // Reset the position of the original stream
            await inputStream.CopyToAsync(memoryStream);
            memoryStream.Position = 0; // Reset the position of the cloned stream
            inputStream.Position = 0; // Reset the position of the original stream

            return memoryStream;
        }
        
        public string QuestionText
        {
            get => _questionText;
            set => SetProperty(ref _questionText, value);
        }
        
        public ImageSource PhotoSource
        {
            get => _photoSource;
            set => SetProperty(ref _photoSource, value);
        }
        
        public string Flash
        {
            get => _flash;
            set => SetProperty(ref _flash, value);
        }

        public string Camera
        {
            get => _camera;
            set => SetProperty(ref _camera, value);
        }

        public bool IsCamera
        {
            get => _is_camera;
            // Changing IsCamera also raises a change for IsNotCamera, so bindings to the inverse
            // flag update too.
            set => SetProperty(ref _is_camera, value, onChanged: () => OnPropertyChanged(nameof(IsNotCamera)));
        }

        public bool IsNotCamera => !IsCamera;
        
        public CameraInfo SelectedCamera
        {
            get => selectedCamera;
            set => SetProperty(ref selectedCamera, value);
        }

        public ImageSource CurrentImageSource
        {
            get => _current_image_source;
            set => SetProperty(ref _current_image_source, value);
        }
    }
}
