/*
 * Android permission manager: tracking permission is always reported as granted and never denied,
 * while the GPS state is read from the location service and the GPS settings screen can be opened.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.Provider;
using Android.Widget;
using Android.OS;
using TalviBex.Utils;
using CommunityToolkit.Maui;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace TalviBex;

internal sealed class PermissionManager : IPermissionManager
{
    public bool HasDeniedPermissionToTrack => false;

    public void OpenAppSettingsForLocationTracking()
    {
    }

    public Task<bool> RequestTrackingPermission()
    {
        return Task.FromResult(true);
    }

    public bool IsGpsTurnedOn()
    {
        var locationManager = (LocationManager)global::Android.App.Application.Context.GetSystemService(Context.LocationService)!;
        return locationManager.IsProviderEnabled(LocationManager.GpsProvider);
    }

    public void OpenGpsSettings()
    {
        Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
        // NewTask is needed because the activity is started from the application context, not from
        // an activity.
        intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
        try
        {
            global::Android.App.Application.Context.StartActivity(intent);
        }
        catch (Android.Content.ActivityNotFoundException)
        {
            // If no activity can handle the location settings intent, a short toast reports it
            // instead of letting the exception escape.
            Toast.MakeText(global::Android.App.Application.Context, "Error: Gps Activity",
                ToastLength.Short).Show();
        }
    }

}
