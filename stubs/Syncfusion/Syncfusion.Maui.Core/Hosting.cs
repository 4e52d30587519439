// Stand-in for Syncfusion.Maui.Core.Hosting (called by MauiProgram.cs): the stand-in controls need no handlers, so
// there is nothing to register.
using Microsoft.Maui.Hosting;

namespace Syncfusion.Maui.Core.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
}
