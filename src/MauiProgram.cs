/*
 * Builds the MAUI application: sets App as the root, enables the toolkit, camera, maps and
 * Syncfusion, loads fonts under aliases, sets up Sentry reporting, maps MyMap to the custom map
 * handler and registers platform services as singletons. ServiceProvider then exposes the built
 * container statically, so code that is not constructor-injected can resolve those services.
 */
using CommunityToolkit.Maui;
using TalviBex.Controls;
using TalviBex.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Maui.Core.Handlers;
using Sentry;
using TalviBex.Handlers;
using Syncfusion.Maui.Core.Hosting;
using Microsoft.Maui.Maps.Handlers;
using Microsoft.Maui.Maps;
using Microsoft.Maui.Controls.Maps;
using TalviBex.Model;
using TalviBex.Data.Local;
using TalviBex.Data.Remote;
using TalviBex.Platforms.Android;

namespace TalviBex
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .UseMauiCommunityToolkitCamera()
                .UseMauiMaps()
                .ConfigureSyncfusionCore()
                .ConfigureFonts(fonts =>
                {
                    // Code and XAML refer to each font by the second argument, its alias, not by
                    // the file name.
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                    fonts.AddFont("Roboto-Regular.ttf", "Roboto");
                    fonts.AddFont("FontAwesome6Free-Solid-900.otf", "FAIcons");
                })
                .UseSentry(options =>
                {
                    options.Dsn = "SENTRY_DSN_PLACEHOLDER";
                    // Only Error-level and higher log entries become events, and a 0.1 sample rate
                    // traces about one transaction in ten.
                    options.MinimumEventLevel = LogLevel.Error;
                    options.TracesSampleRate = 0.1;
                    options.Debug = false;
                })
                .ConfigureMauiHandlers(handlers =>
                {
                    // Without this registration MyMap would use the stock handler and the custom
                    // markers would not appear.
                    handlers.AddHandler(typeof(MyMap), typeof(CustomMapHandler));
                });

            builder.Services.AddSingleton<ISQLite, SqliteDatabase>();
            builder.Services.AddSingleton<IGrassrootsApi, GrassrootsRestClient>();
            builder.Services.AddSingleton<IPermissionManager, PermissionManager>();
            builder.Services.AddSingleton<IDeviceIdentifier, DeviceIdentifier>();
            builder.Services.AddSingleton<IAppVersion, AppVersion>();
            builder.Services.AddSingleton<IToastMessage, ToastMessage>();

            return builder.Build();
        }
    }

    public static class ServiceProvider
    {
        public static TService GetService<TService>() => Current.GetService<TService>();
        /// <summary>
        /// Reads the container from the running application, so it can only be used after the app
        /// has been built and started.
        /// </summary>
        public static IServiceProvider Current => MauiApplication.Current.Services;
    }
}
