namespace TalviBex.Utils;
using Microsoft.Extensions.Logging;

/// <summary>
/// The Mobile version of the Logger class
/// </summary>
public partial class Logger
{
    /// <summary>
    /// This version has an empty body, so any attachment passed to it is dropped.
    /// </summary>
    public static partial void AddAttachment(byte[] manifest, string fileName)
    {
    }
}
