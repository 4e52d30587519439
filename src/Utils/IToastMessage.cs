/*
 * Transient on-screen messages, short or long; on Android they are toasts.
 */
namespace TalviBex.Utils
{
    public interface IToastMessage
    {
        void ShortAlert(string message);
        void LongAlert(string message);
    }
}
