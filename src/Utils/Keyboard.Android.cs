/*
 * Android body of the partial HideKeyboard: hides the soft keyboard for the current activity's
 * focused view, doing nothing when the activity, focus or input manager is missing.
 */
using Android.Content;
using Android.Net;
using Android.Views.InputMethods;

namespace TalviBex.Utils;

public static partial class Keyboard
{
    public static partial void HideKeyboard()
    {
        var activity = Platform.CurrentActivity;
        var inputMethodManager = activity?.GetSystemService(Context.InputMethodService);
        
        if (activity?.CurrentFocus is not null && inputMethodManager is InputMethodManager inputManager)
            inputManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
    }
}
