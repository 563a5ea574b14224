/*
 * Answers OS-version and device-model questions from an IDeviceInfo resolved once from the
 * AppSettings container; the version checks compare only the major version number.
 */
using Autofac;

namespace TellaLor.Core
{
    public sealed class OSVersionHelper
    {
        public OSVersionHelper() { }

        /// <summary>
        /// Cached on first use; needs AppSettings to have its IoCContainer configured before
        /// any check runs.
        /// </summary>
        static IDeviceInfo deviceInfo;

        private static IDeviceInfo DeviceInfo {
            get {
                if(deviceInfo == null) {
                    deviceInfo = AppSettings.Instance.IoCContainer.Resolve<IDeviceInfo>();
                }

                return deviceInfo;
            }
        }

        const int iOS_11_VERSION = 11;
        const int iOS_14_VERSION = 14;

        /// <summary>
        /// Inclusive on equality: a device on major version 14 passes both the 11 and 14 checks,
        /// while version 13 passes only the 11 check.
        /// </summary>
        public static bool AreEqualOrGreaterThan(int osMajorVersion, int majorVersionToCompare)
        {
            return osMajorVersion >= majorVersionToCompare;
        }

        public static bool IsCurrentEqualOrGreaterThaniOS11()
        {
            return AreEqualOrGreaterThan(DeviceInfo.MajorVersion, iOS_11_VERSION);
        }

        public static bool IsCurrentEqualOrGreaterThaniOS14()
        {
            return AreEqualOrGreaterThan(DeviceInfo.MajorVersion, iOS_14_VERSION);
        }

        public static bool IsiPhoneX()
        {
            return DeviceInfo.IsiPhoneX;
        }
    }
}
