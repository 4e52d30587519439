/*
 * Every capture appends a timestamped line to one text file per day under the app data folder.
 * CaptureMessage also sends to Sentry only at Error level and above; CaptureException always does,
 * while writing the message and full exception text locally.
 */
using Microsoft.Extensions.Logging;
using Sentry;

namespace TalviBex.Utils;

public partial class Logger
{
    /// <summary>
    /// Serializes appends so lines from concurrent callers don't interleave in the day's file.
    /// </summary>
    private static readonly object locker = new object();

    public static partial void AddAttachment(byte[] manifest, string fileName);

    /// <summary>
    /// Folder that holds the Logs folder (one file a day) and the Zips folder used when logs are sent.
    /// </summary>
    public static string LogFilePath()
    {
        return FileSystem.Current.AppDataDirectory;
    }

    public static void CaptureMessage(string message, LogLevel level = LogLevel.Information)
    {
        Write(level, message);
        // Critical messages also pass this test and are sent with Sentry's Error level.
        if (level >= LogLevel.Error)
        {
            SentrySdk.CaptureMessage(message, SentryLevel.Error);
        }
    }

    public static void CaptureException(Exception exception, string message)
    {
        Write(LogLevel.Error, message + Environment.NewLine + exception);
        SentrySdk.CaptureException(exception);
    }

    private static void Write(LogLevel level, string message)
    {
        try
        {
            var directory = Path.Combine(LogFilePath(), "Logs");
            lock (locker)
            {
                Directory.CreateDirectory(directory);
                // The file name takes the local date, so writing switches to a new file at local
                // midnight.
                File.AppendAllText(Path.Combine(directory, $"log-{DateTime.Now:yyyy-MM-dd}.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
        catch (Exception)
        {
            // Logging never stops the app.
        }
    }
}
