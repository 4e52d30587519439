/*
 * Android IToastMessage that shows the message as a native toast on the application context,
 * either short or long.
 */
using Android.Widget;
using TalviBex.Utils;

namespace TalviBex.Platforms.Android;

public class ToastMessage : IToastMessage
{
    public void ShortAlert(string message)
    {
        Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Short).Show();
    }

    public void LongAlert(string message)
    {
        Toast.MakeText(global::Android.App.Application.Context, message, ToastLength.Long).Show();
    }
}
