// Stand-in for the device's connectivity plugin: the network state is the device's (connected
// until the host says otherwise); IsRemoteReachable really tries a TCP connection.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType { Cellular, WiFi, Desktop, Wimax, Other, Bluetooth }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public class DeviceConnectivity : IConnectivity
    {
        public bool IsConnected { get; private set; } = true;

        /// <summary>
        /// A fixed WiFi while connected in this stub; the plugin reports the device's actual
        /// connection types, such as Cellular.
        /// </summary>
        public IEnumerable<ConnectionType> ConnectionTypes =>
            IsConnected ? new[] { ConnectionType.WiFi } : new ConnectionType[0];

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;

        /// <summary>Called by the host when the device goes offline or online.</summary>
        public void SetConnected(bool connected)
        {
            if (connected == IsConnected)
                return;
            IsConnected = connected;
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
            ConnectivityTypeChanged?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = connected, ConnectionTypes = ConnectionTypes });
        }

        public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
        {
            if (!IsConnected)
                return false;
            host = host.Replace("https://", "").Replace("http://", "").TrimEnd('/');
            try
            {
                using (var client = new TcpClient())
                {
                    var connect = client.ConnectAsync(host, port);
                    return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public static class CrossConnectivity
    {
        static readonly DeviceConnectivity current = new DeviceConnectivity();

        public static IConnectivity Current => current;

        public static DeviceConnectivity Device => current;
    }
}
