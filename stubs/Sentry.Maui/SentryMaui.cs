// Stand-in for Sentry.Maui: UseSentry and SentryMauiOptions. No error-report server exists here, so
// UseSentry takes the options the app gives and starts no Sentry client (SentrySdk stays disabled and
// sends nothing).
using Sentry.Extensions.Logging;
using Sentry.Maui;

namespace Sentry.Maui
{
    /// <summary>Sentry's options for a MAUI app: the core options (Dsn, TracesSampleRate, Debug) plus the logging levels.</summary>
    public class SentryMauiOptions : SentryHostOptions
    {
    }
}

namespace Sentry
{
    public static class SentryMauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
        {
            configureOptions?.Invoke(new SentryMauiOptions());
            return builder;
        }
    }
}
