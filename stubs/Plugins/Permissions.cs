// Stand-in for the Plugin.Permissions package (not served here). The phone's permission prompt is
// the host's: this one grants a permission as soon as it is asked for.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Storage }
    public enum PermissionStatus { Denied, Granted, Unknown }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission { }
    public class StoragePermission : BasePermission { }

    public class PermissionsImplementation
    {
        PermissionStatus status = PermissionStatus.Unknown;

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(status);

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            status = PermissionStatus.Granted;
            return Task.FromResult(status);
        }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }
}
