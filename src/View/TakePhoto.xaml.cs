/*
 * Runs a camera page that hands its camera view to a TakePhotoViewModel and selects the rear
 * camera each time it appears. When a photo is captured, its bytes are copied once. Those bytes
 * feed an on-screen preview and a numbered JPEG in the app's external Pictures folder. The saved
 * file is then reopened and passed to the picture view model as the answer. A switch handler
 * toggles between the front and rear cameras.
 */
using CommunityToolkit.Maui.Views;
using TalviBex.Utils;
using TalviBex.Viewmodel;
using Android.App;
using Android.OS;

namespace TalviBex.View;

public partial class TakePhoto : ContentPage
{
    public TakePhoto(TakePhotoViewModel viewModel)
    {
        // The view model is assigned before InitializeComponent, so bindings created while the
        // XAML loads find it already in place.
        BindingContext = viewModel;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        var vm = BindingContext as TakePhotoViewModel;
        if (vm != null)
        {
            // The view model gets this page's camera view again on every appearance.
            vm.MyCamera = MyCamera;
            SetRearCamera(vm);
        }
        base.OnAppearing();
    }

    /// <summary>
    /// Selects the first rear-facing camera, or null if none is rear. An empty list leaves the
    /// selection unchanged. Being async void, OnAppearing does not wait for it.
    /// </summary>
    public async void SetRearCamera(TakePhotoViewModel vm)
    {
        var availableCameras = await MyCamera.GetAvailableCameras(CancellationToken.None);
        if (availableCameras.Count > 0)
        {
            vm.SelectedCamera = availableCameras.FirstOrDefault(camera => camera.Position == CommunityToolkit.Maui.Core.Primitives.CameraPosition.Rear);
        }
    }

    private async void MyCamera_MediaCaptured(object sender, MediaCapturedEventArgs e)
    {
        try
        {
            var vm = this.BindingContext as TakePhotoViewModel;
            Logger.CaptureMessage("Displaying photo on picture questions screen.", Microsoft.Extensions.Logging.LogLevel.Information);
            // The preview reads its own copy of the photo, each time it loads, so it never shares
            // e.Media with the copy saved below.
            byte[] photo = ((MemoryStream)await vm.pictureViewModel.CloneStreamAsync(e.Media)).ToArray();
            // If the capture event runs off the UI thread, setting the preview source is
            // marshalled onto it.
            if (Dispatcher.IsDispatchRequired)
            {
                Dispatcher.Dispatch(() => vm.pictureViewModel.CurrentImageSource = ImageSource.FromStream(() => new MemoryStream(photo)));
            }
            else
            {
                vm.pictureViewModel.CurrentImageSource = ImageSource.FromStream(() => new MemoryStream(photo));
            }

            if (vm != null)
            {
                // The saved copy is read from the photo already copied above.
                Stream ms = new MemoryStream(photo);
                string directory = string.Empty;
                // Photos go in a "TalviBex" folder under the app's external Pictures directory, and
                // the folder is created on first use.
                directory = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath;

                // Appends the folder name with exactly one slash, whether or not the base path
                // already ends in one.
                if (directory.EndsWith("/"))
                    directory = directory + "TalviBex";
                else
                    directory = directory + "/TalviBex";
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                string filePath = GetNextFileName(directory, "Picture", "jpg");
                using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    await ms.CopyToAsync(fileStream);
                    // Flushed so the file read back below holds the whole photo.
                    await fileStream.FlushAsync();

                    //If saving the image was sucessful, add its path to the answer
                    if (File.Exists(filePath))
                    {
                        // This read stream is passed to SavePictureAnswer still open and is not
                        // disposed here.
                        var fileResult = File.OpenRead(filePath);
                        vm.pictureViewModel.SavePictureAnswer(fileResult);

                    }
                }

            }
        }
        catch (Exception ex)
        {
            // Failures while copying, saving or answering are logged and not rethrown.
            Logger.CaptureException(ex, "MyCamera_MediaCaptured");
        }
    }

    /// <summary>
    /// Lists files matching baseName_*.extension and parses the text after the underscore as an
    /// integer, counting non-numeric suffixes as 0. It returns the next number after the highest.
    /// For example, Picture_1, Picture_4 and Picture_x give 1, 4 and 0, so the result is
    /// Picture_5.jpg. An empty folder gives Picture_1.jpg.
    /// </summary>
    private string GetNextFileName(string directory, string baseName, string extension)
    {
        var existingFiles = Directory.GetFiles(directory, $"{baseName}_*.{extension}")
                                     .Select(f => Path.GetFileNameWithoutExtension(f).Substring(baseName.Length + 1))
                                     .Select(f => int.TryParse(f, out int num) ? num : 0)
                                     .ToList();

        int nextNumber = existingFiles.Any() ? existingFiles.Max() + 1 : 1;
        return Path.Combine(directory, $"{baseName}_{nextNumber}.{extension}");
    }

    /// <summary>
    /// If the rear camera is selected, switches to the front one, which is null when no front
    /// camera exists. Any other selection, including null, becomes the rear camera.
    /// </summary>
    private async void SwitchCamera(object sender, System.EventArgs e)
    {
        var vm = BindingContext as TakePhotoViewModel;
        if (vm != null)
        {
            var availableCameras = await MyCamera.GetAvailableCameras(CancellationToken.None);
            var frontCamera = availableCameras.FirstOrDefault(camera => camera.Position == CommunityToolkit.Maui.Core.Primitives.CameraPosition.Front);
            var rearCamera = availableCameras.FirstOrDefault(camera => camera.Position == CommunityToolkit.Maui.Core.Primitives.CameraPosition.Rear);
            if (vm.SelectedCamera == rearCamera)
                vm.SelectedCamera = frontCamera;
            else
                vm.SelectedCamera = rearCamera;
        }
    }
}
