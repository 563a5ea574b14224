// Stand-in for the permissions plugin: answers as the device is set (Allow); a granted
// permission stays granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Location, Storage }

    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Whether the user allows a permission when the app asks for it.</summary>
        public static bool Allow { get; set; } = true;

        readonly HashSet<Permission> granted = new HashSet<Permission>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            // Never asks the OS: any permission not granted through this stub reports Denied.
            return Task.FromResult(granted.Contains(permission) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var result = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (Allow)
                {
                    granted.Add(permission);
                }
                result[permission] = Allow ? PermissionStatus.Granted : PermissionStatus.Denied;
            }
            System.Console.WriteLine("device: asked for " + string.Join(", ", permissions) + (Allow ? ", allowed" : ", denied"));
            return Task.FromResult(result);
        }

        /// <summary>
        /// Empty here; in the real plugin this hands the OS's answer to the waiting permission
        /// request.
        /// </summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
        }
    }
}
