// Stand-in for CommunityToolkit.Maui: TalviBex imports these namespaces but uses nothing from them;
// each holds one small type of the real library so that the imports compile.
namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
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
