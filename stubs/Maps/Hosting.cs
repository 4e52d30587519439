// Stands in for the MAUI Maps builder call: the device draws the map through the app's own handler, so it sets up nothing.
namespace Microsoft.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
}
