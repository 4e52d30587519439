using System.IO.Compression;

namespace TalviBex.Utils
{
    public static class EmailService
    {
        /// <summary>
        /// Zips the log folder into the temporary folder and opens a mail with the zip attached.
        /// False when there is nothing to send or the mail cannot be composed.
        /// </summary>
        public static async Task<bool> ZipAndEmailLogsAsync(string directory, string temporaryDirectory, string subject, string body)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    return false;
                }
                Directory.CreateDirectory(temporaryDirectory);
                var zipPath = Path.Combine(temporaryDirectory, $"logs-{DateTime.Now:yyyyMMdd-HHmmss}.zip");
                ZipFile.CreateFromDirectory(directory, zipPath);

                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    Attachments = new List<EmailAttachment> { new EmailAttachment(zipPath) }
                };
                await Email.Default.ComposeAsync(message);
                return true;
            }
            catch (Exception ex)
            {
                Logger.CaptureException(ex, "Unable to send the log files");
                return false;
            }
        }
    }
}
