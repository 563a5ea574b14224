/*
 * Declares read-only app and device facts: app name, bundle name, version and build number, OS
 * version, device name and model, a major version number, and an iPhone X flag.
 */
using System.Runtime.CompilerServices;

namespace TellaLor.Core
{
    public interface IDeviceInfo
    {
        string Appname { get; }
        string AppBundleName { get; }
        string AppVersion { get; }
        int BuildNumber { get; }
        string OsVersion { get; }
        string DeviceName { get; }
        string DeviceModelNumber { get; }
        int MajorVersion { get; }
        bool IsiPhoneX { get; }
    }
}
