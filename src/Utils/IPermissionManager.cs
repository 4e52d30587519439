/*
 * Location-tracking permission and GPS checks, with shortcuts to the matching system settings
 * screens.
 */
namespace TalviBex.Utils
{
    public interface IPermissionManager
    {
        bool HasDeniedPermissionToTrack { get; }
        void OpenAppSettingsForLocationTracking();
        void OpenGpsSettings();
        Task<bool> RequestTrackingPermission();
        bool IsGpsTurnedOn();
    }
}
