/*
 * Runs a modal camera screen. Toolbar buttons send a string parameter through ToolbarCommand to
 * OnToolbarCommand, which closes the modal, toggles the flash, or captures with the CameraView in
 * MyCamera and then closes. Choosing a camera through SelectedCamera picks that camera's supported
 * resolution nearest to the size in the "CustomPhotoSettings" script property, or nearest to 800
 * by 600 when that property is absent or cannot be read. FlashMode and FlashColor are always set
 * together by ToggleFlash, so the button colour tracks the flash state. MyCamera is not assigned
 * here, so it must hold the camera view before the camera command runs.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using TalviBex.Model;
using TalviBex.Utils;
using TalviBex.Viewmodel.QuestionViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TalviBex.Viewmodel
{
    public class TakePhotoViewModel : QuestionsViewModel
    {
        /// <summary>
        /// Public field that this class never assigns; if it is null, the capture call throws and
        /// the camera case's catch only logs it.
        /// </summary>
        public CameraView MyCamera;
        private CameraInfo _selected_camera;
        private CameraFlashMode _flash_mode;
        /// <summary>
        /// Starts grey, the colour that ToggleFlash pairs with CameraFlashMode.Off.
        /// </summary>
        private string _flash_color = "#808080";
        private Microsoft.Maui.Graphics.Size selectedResolution;

        public PictureViewModel pictureViewModel;

        /// <summary>
        /// The base view model is built with a null Question; Navigation is the stack that both the
        /// close and camera commands pop.
        /// </summary>
        public TakePhotoViewModel(PictureViewModel pictureViewModel, INavigation navigation) : base((Question)null)
        {
            this.pictureViewModel = pictureViewModel;
            Navigation = navigation;
            this.ToolbarCommand = new Command<string>((string param) =>
            {
                OnToolbarCommand(param);
            });
        }

        public ICommand ToolbarCommand { get; }

        public CameraInfo SelectedCamera
        {
            get => _selected_camera;
            set
            {
                SetProperty(ref _selected_camera, value, propertyName: nameof(SelectedCamera), onChanged: () =>
                {
                    if (_selected_camera != null)
                    {
                        // The raw text is read before the try so that the catch below can log
                        // exactly what failed to parse.
                        string customPhotoSettingsJson = GlobalPetition.GetStringScriptProperty("CustomPhotoSettings");

                        try
                        {
                            var customPhotoSettings = GlobalPetition.GetJsonStringScriptProperty<CustomPhotoSettings>("CustomPhotoSettings");

                            if (customPhotoSettings != null)
                            {
                                // Candidates are scored by the sum of width and height
                                // differences. For a custom 1280x720, a 1280x960 mode scores 240
                                // and a 1920x1080 mode scores 1000, so 1280x960 wins. OrderBy is
                                // stable, so ties keep the camera's list order, and an empty list
                                // yields a zero Size.
                                SelectedResolution = _selected_camera.SupportedResolutions
                                    .OrderBy(r => Math.Abs(r.Width - customPhotoSettings.CustomPhotoResolution.Width) +
                                                  Math.Abs(r.Height - customPhotoSettings.CustomPhotoResolution.Height))
                                    .FirstOrDefault();
                            }
                            // DEFAULT TO 800 X 600 IF NO CUSTOM RESOLUTION IS DEFINED
                            else
                            {
                                SelectedResolution = _selected_camera.SupportedResolutions
                                    .OrderBy(r => Math.Abs(r.Width - 800) + Math.Abs(r.Height - 600))
                                    .FirstOrDefault();
                            }
                        }
                        catch (Exception e)
                        {

                            // If the settings JSON parsed but has no CustomPhotoResolution, the
                            // scoring lambda throws on the null and lands here, so the selection
                            // still falls back to 800 by 600.
                            try
                            {
                                Logger.CaptureException(e, "Error parsing custom photo settings => " + customPhotoSettingsJson);

                                SelectedResolution = _selected_camera.SupportedResolutions
                                 .OrderBy(r => Math.Abs(r.Width - 800) + Math.Abs(r.Height - 600))
                                 .FirstOrDefault();
                            }
                            catch (Exception e1)
                            {

                                // When even the fallback fails, SelectedResolution keeps whatever
                                // value it had before.
                                Logger.CaptureException(e1, "Fatal error setting resolution.");
                            }

                        }

                    }
                });
            }
        }

        public CameraFlashMode FlashMode
        {
            get => _flash_mode;
            set => SetProperty(ref _flash_mode, value, propertyName: nameof(FlashMode));
        }

        public string FlashColor
        {
            get => _flash_color;
            set => SetProperty(ref _flash_color, value, propertyName: nameof(FlashColor));
        }

        public Microsoft.Maui.Graphics.Size SelectedResolution
        {
            get => selectedResolution;
            set => SetProperty(ref selectedResolution, value, propertyName: nameof(SelectedResolution));
        }

        /// <summary>
        /// async void, so callers cannot await it; each case catches and logs its own exceptions
        /// instead of letting them escape.
        /// </summary>
        public async void OnToolbarCommand(string param)
        {
            switch (param)
            {
                case "close":
                    try
                    {
                        // Unwind (return) to main activity.
                        await Navigation.PopModalAsync();
                    }
                    catch (Exception e)
                    {
                        Logger.CaptureException(e, "Exception while closing Take Photo.");
                    }
                    break;

                case "toggle-flash":
                    this.ToggleFlash();
                    break;

                case "camera":
                    try
                    {
                        Logger.CaptureMessage("Camera image selected to capture photo image.", LogLevel.Information);
                        // The modal is popped only after capture completes and a further 500 ms
                        // delay, so a capture failure skips the pop and leaves the screen open.
                        await MyCamera.CaptureImage(CancellationToken.None);

                        await Task.Delay(500);
                        // Unwind (return) to main activity.
                        await Navigation.PopModalAsync();

                        Logger.CaptureMessage("Done capturing photo image.", LogLevel.Information);
                    }
                    catch (Exception e)
                    {
                        Logger.CaptureException(e, "Exception while capturing image.");
                    }

                    break;
            }
        }

        /// <summary>
        /// Any mode other than Off, including Auto if it was set elsewhere, switches to Off; only
        /// Off switches to On.
        /// </summary>
        public void ToggleFlash()
        {
            Logger.CaptureMessage("Toggling flash", LogLevel.Information);

            if (this.FlashMode == CameraFlashMode.Off)
            {
                this.FlashColor = "#ffffff";
                this.FlashMode = CameraFlashMode.On;
            }
            else
            {
                this.FlashColor = "#808080";
                this.FlashMode = CameraFlashMode.Off;
            }
        }

        /// <summary>
        /// Shape of the "CustomPhotoSettings" JSON; a null result from the property read selects
        /// the 800 by 600 branch.
        /// </summary>
        private class CustomPhotoSettings
        {
            public CustomPhotoResolution CustomPhotoResolution { get; set; }
        }

        /// <summary>
        /// Defaults equal the 800 by 600 fallback, so a member that is not set keeps that size.
        /// </summary>
        public class CustomPhotoResolution
        {
            public int Height { get; set; } = 600;

            public int Width { get; set; } = 800;
        }
    }
}
