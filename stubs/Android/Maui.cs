// Stands in for MAUI's Android layer (Microsoft.Maui.Core on net-android): MauiApplication, which builds the
// app when Android creates the process, MauiAppCompatActivity, which makes its window, and Platform.CurrentActivity
// (an extension on Essentials' Platform).
using Android.OS;
using Android.Runtime;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
            Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }

        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Services = CreateMauiApp().Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        // The window this activity shows, made by the running application.
        public IWindow Window { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Microsoft.Maui.ApplicationModel.PlatformAndroid.currentActivity = this;
            Window = MauiApplication.Current.Application.CreateWindow(null);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    // Essentials on net10.0 has an empty Platform class; on Android it carries CurrentActivity.
    public static class PlatformAndroid
    {
        internal static Android.App.Activity currentActivity;

        extension(Platform)
        {
            public static Android.App.Activity CurrentActivity => currentActivity;
        }
    }
}
