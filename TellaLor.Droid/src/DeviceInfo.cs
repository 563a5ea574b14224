/*
 * Supplies device and app details for the shared code. App values come from the current activity's
 * package and resources, and device values come from the CrossDeviceInfo plugin. Each property is
 * read fresh on every access, so the activity-based ones need a current activity.
 */
using TellaLor.Core;
using TellaLor.Droid.Helpers;
using Plugin.CurrentActivity;
using Plugin.DeviceInfo;
using System;
using System.Linq;

namespace TellaLor.Droid
{
    /// <summary>
    /// Get device info - platform implementation
    /// </summary>
    public class DeviceInfo : IDeviceInfo
    {
        public DeviceInfo() { }

        public string Appname
        {
            get { return Resource.String.app_name.GetStringResource(); }
        }

        public string AppBundleName
        {
            get { return CrossCurrentActivity.Current.Activity.PackageName; }
        }

        public string AppVersion
        {
            // Package info is queried on each read; BuildNumber does the same for VersionCode.
            get { return CrossCurrentActivity.Current.Activity.PackageManager.GetPackageInfo(CrossCurrentActivity.Current.Activity.PackageName, 0).VersionName; }
        }

        public int BuildNumber
        {
            get { return CrossCurrentActivity.Current.Activity.PackageManager.GetPackageInfo(CrossCurrentActivity.Current.Activity.PackageName, 0).VersionCode; }
        }

        public string DeviceModelNumber
        {
            get { return CrossDeviceInfo.Current.Model; }
        }

        public string DeviceName
        {
            // Returns the plugin's device Id, not a user-chosen name.
            get { return CrossDeviceInfo.Current.Id; }
        }

        public string OsVersion
        {
            get { return CrossDeviceInfo.Current.Version; }
        }

        public int MajorVersion
        {
            // Takes the text before the first dot of OsVersion, so "9.0" gives 9 and "10" gives
            // 10.
            get { return Convert.ToInt16(OsVersion.Split('.').First()); }
        }

        public bool IsiPhoneX
        {
            // Always false on Android.
            get { return false; }
        }
    }
}
