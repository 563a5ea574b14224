// Stand-in for the device-info plugin: a fixed model, with this machine's name and OS version.
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Model { get; }
        string Id { get; }
        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public class CrossDeviceInfo : IDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string Model => "Stand-in phone";
        public string Id => System.Environment.MachineName;
        public string Version => System.Environment.OSVersion.Version.ToString();
    }
}
