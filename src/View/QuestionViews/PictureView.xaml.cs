/*
 * Shows a picture question, opens camera capture and sizes its image. The click handler obtains
 * camera permission, then opens a modal TakePhoto page given this view's view model and
 * navigation. The size handler works out the image height from the main display, not from the
 * view's own size.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using TalviBex.Utils;
using TalviBex.Viewmodel;
using TalviBex.Viewmodel.QuestionViewModels;
using System;
using System.Runtime.CompilerServices;

namespace TalviBex.View.QuestionViews
{
    public partial class PictureView : ContentView
    {
        public PictureView(PictureViewModel pictureViewModel)
        {
            InitializeComponent();
            BindingContext = pictureViewModel;
        }

        async void take_Clicked(object sender, EventArgs e)
        {
            Logger.CaptureMessage("Take Photo clicked.", LogLevel.Information);

            if (BindingContext is PictureViewModel vm)
            {
                var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (status != PermissionStatus.Granted)
                {
                    // Asks the user only when permission is not already granted; if it is still
                    // refused, the handler ends without opening the camera or telling the user.
                    status = await Permissions.RequestAsync<Permissions.Camera>();
                }

                if (status == PermissionStatus.Granted)
                {
                    await Navigation.PushModalAsync(new TakePhoto(new TakePhotoViewModel(vm, Navigation)));
                }
            }
        }

        void PictureView_SizeChanged(object sender, EventArgs e)
        {
            // Pixels divided by density give device-independent units, matching HeightRequest;
            // e.g. 2400 px at density 3 gives 800, so a portrait non-tablet phone gets 800 - 360 =
            // 440.
            double screenheight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;

            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                MyImage.HeightRequest = screenheight - 260d;
            }
            else if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            {
                MyImage.HeightRequest = screenheight - 360d;
            }
            else if (DeviceDisplay.MainDisplayInfo.Width > DeviceDisplay.MainDisplayInfo.Height)
            {
                MyImage.HeightRequest = screenheight - 300d;
            }
            else
            {
                MyImage.HeightRequest = screenheight - 360d;
            }
        }
    }
}
