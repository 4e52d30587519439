/*
 * Launch activity for the MAUI app; the listed configuration changes are handled in place rather
 * than recreating it.
 */
using Android.App;
using Android.Content.PM;

namespace TalviBex;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity
{
}
