// Stand-in for CommunityToolkit.Maui: TalviBex imports these namespaces but uses nothing from them;
// each holds one small type of the real library so that the imports compile.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        /// <summary>The stand-in's views need no handlers or services, so there is nothing to register.</summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast
    {
        public string Text { get; private init; }

        public static Toast Make(string text) => new() { Text = text };
    }
}

namespace CommunityToolkit.Maui.Core.Handlers
{
    /// <summary>Popups here need no handler: the device shows them from Popup.OpenPopups.</summary>
    public class PopupHandler
    {
    }
}
