// Stand-in for CommunityToolkit.Maui: the builder calls of the toolkit and its camera, and namespaces that
// TalviBex imports but uses nothing from, each with one small type of the real library so that the imports compile.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        // The device draws the stand-in popups and camera view without handlers, so these set up nothing.
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

        public static MauiAppBuilder UseMauiCommunityToolkitCamera(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
    }
}

namespace CommunityToolkit.Maui.Core.Handlers
{
    /// <summary>Popups here need no handler: the device shows them from Popup.OpenPopups.</summary>
    public class PopupHandler
    {
    }
}
