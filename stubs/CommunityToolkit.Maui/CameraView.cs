// Stand-in for CommunityToolkit.Maui.Camera's CameraView, CameraInfo, CameraFlashMode and CameraPosition.
// The phone has a rear and a front camera; a capture gives a blank (white) PNG image of the
// requested resolution.
using System.Buffers.Binary;
using System.IO.Compression;
using CommunityToolkit.Maui.Camera;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;

namespace CommunityToolkit.Maui.Core.Primitives
{
    public enum CameraPosition { Unknown, Rear, Front }
}

namespace CommunityToolkit.Maui.Core
{
    public enum CameraFlashMode { Off, On, Auto }

    public class CameraInfo
    {
        public CameraInfo(CameraPosition position, IEnumerable<Size> supportedResolutions)
        {
            Position = position;
            SupportedResolutions = supportedResolutions.ToList();
        }

        public CameraPosition Position { get; }
        public IReadOnlyList<Size> SupportedResolutions { get; }
    }
}

namespace CommunityToolkit.Maui.Camera
{
    public static class CameraViewDefaults
    {
        public static Size ImageCaptureResolution { get; } = Size.Zero;
        public static CameraFlashMode CameraFlashMode { get; } = CameraFlashMode.Off;
    }
}

namespace CommunityToolkit.Maui.Views
{
    public class MediaCapturedEventArgs : EventArgs
    {
        public MediaCapturedEventArgs(Stream media) => Media = media;

        public Stream Media { get; }
    }

    public class CameraView : View
    {
        // The phone's cameras, the same objects on every call, as the platform's camera list is.
        static readonly IReadOnlyList<CameraInfo> cameras = new[]
        {
            new CameraInfo(CameraPosition.Rear, new Size[] { new(4032, 3024), new(1920, 1080), new(1280, 720), new(800, 600), new(640, 480) }),
            new CameraInfo(CameraPosition.Front, new Size[] { new(1920, 1080), new(1280, 720), new(640, 480) }),
        };

        public static readonly BindableProperty SelectedCameraProperty = BindableProperty.Create(nameof(SelectedCamera), typeof(CameraInfo), typeof(CameraView), null, BindingMode.TwoWay);
        public static readonly BindableProperty ImageCaptureResolutionProperty = BindableProperty.Create(nameof(ImageCaptureResolution), typeof(Size), typeof(CameraView), CameraViewDefaults.ImageCaptureResolution);
        public static readonly BindableProperty CameraFlashModeProperty = BindableProperty.Create(nameof(CameraFlashMode), typeof(CameraFlashMode), typeof(CameraView), CameraViewDefaults.CameraFlashMode);

        public event EventHandler<MediaCapturedEventArgs> MediaCaptured;

        public CameraInfo SelectedCamera
        {
            get => (CameraInfo)GetValue(SelectedCameraProperty);
            set => SetValue(SelectedCameraProperty, value);
        }

        public Size ImageCaptureResolution
        {
            get => (Size)GetValue(ImageCaptureResolutionProperty);
            set => SetValue(ImageCaptureResolutionProperty, value);
        }

        /// <summary>
        /// The flash mode is only stored here, and no capture reads it, while the toolkit's camera
        /// view applies it to the device's flash.
        /// </summary>
        public CameraFlashMode CameraFlashMode
        {
            get => (CameraFlashMode)GetValue(CameraFlashModeProperty);
            set => SetValue(CameraFlashModeProperty, value);
        }

        public ValueTask<IReadOnlyList<CameraInfo>> GetAvailableCameras(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            return ValueTask.FromResult(cameras);
        }

        /// <summary>
        /// Takes a picture with the selected camera (the first one when none is selected) at
        /// ImageCaptureResolution, or the camera's largest resolution when that is empty, and
        /// raises MediaCaptured with it.
        /// </summary>
        public Task CaptureImage(CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            // A selected camera only picks which resolution list is used; the toolkit's camera
            // view switches the device to that camera before capturing.
            var camera = SelectedCamera ?? cameras[0];
            var size = ImageCaptureResolution;
            if (size.Width < 1 || size.Height < 1)
                size = camera.SupportedResolutions.OrderByDescending(r => r.Width * r.Height).First();
            var media = BlankPng((int)size.Width, (int)size.Height);
            MediaCaptured?.Invoke(this, new MediaCapturedEventArgs(media));
            return Task.CompletedTask;
        }

        // A white 8-bit RGB PNG: signature, IHDR, one zlib IDAT of unfiltered rows, IEND.
        static MemoryStream BlankPng(int width, int height)
        {
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Fastest, leaveOpen: true))
            {
                var row = new byte[1 + width * 3];
                Array.Fill(row, (byte)0xFF, 1, width * 3);
                for (int y = 0; y < height; y++)
                    zlib.Write(row);
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8; // bit depth
            header[9] = 2; // RGB; compression, filter and interlace stay 0

            var png = new MemoryStream();
            png.Write([0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A]);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", []);
            png.Position = 0;
            return png;
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var bytes = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, bytes);
            data.CopyTo(bytes, 4);
            Span<byte> number = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
            png.Write(number);
            png.Write(bytes);
            BinaryPrimitives.WriteUInt32BigEndian(number, Crc32(bytes));
            png.Write(number);
        }

        static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
