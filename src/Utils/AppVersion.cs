/*
 * Reads the running Android package's version name and version code once, at construction, and
 * returns them as strings on request.
 */
using static Android.Icu.Text.Transliterator;
using Android.Content.PM;
using static Android.App.ActivityManager;

namespace TalviBex.Utils
{
    public class AppVersion : IAppVersion
    {
        PackageInfo _appInfo;
        public AppVersion()
        {
            var context = global::Android.App.Application.Context;
            // Flag 0 asks for no optional package details; the version fields come with the basic
            // package info.
            _appInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
        }
        public string GetVersionNumber()
        {
            return _appInfo.VersionName;
        }

        public string GetBuildNumber()
        {
            return _appInfo.VersionCode.ToString();
        }


    }
}
