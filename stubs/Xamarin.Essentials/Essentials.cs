// Stand-in for the Android build of Xamarin.Essentials, which replaces the served netstandard
// build at run time as on a device: Platform keeps the current activity and completes permission
// requests from the activity's OnRequestPermissionsResult; Permissions asks the device.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Platform
    {
        static readonly Dictionary<int, TaskCompletionSource<PermissionStatus>> Requests = new Dictionary<int, TaskCompletionSource<PermissionStatus>>();
        static int _nextRequestCode = 1000;

        public static Activity CurrentActivity { get; private set; }

        /// <summary>
        /// Only the activity passed here is kept, and permission checks and requests keep using it.
        /// Xamarin.Essentials instead follows later activities through lifecycle callbacks, so its
        /// CurrentActivity moves on when the foreground activity changes.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (Requests.Remove(requestCode, out var request))
                request.TrySetResult(grantResults.All(g => g == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied);
        }

        internal static Task<PermissionStatus> RequestAsync(string[] permissions)
        {
            var request = new TaskCompletionSource<PermissionStatus>();
            var requestCode = _nextRequestCode++;
            Requests[requestCode] = request;
            CurrentActivity.RequestPermissions(permissions, requestCode);
            return request.Task;
        }
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
            public abstract Task<PermissionStatus> RequestAsync();
        }

        public abstract class BasePlatformPermission : BasePermission
        {
            public abstract string[] RequiredPermissions { get; }

            public override Task<PermissionStatus> CheckStatusAsync()
            {
                var granted = RequiredPermissions.All(p => Platform.CurrentActivity.CheckSelfPermission(p) == Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }

            public override async Task<PermissionStatus> RequestAsync()
            {
                if (await CheckStatusAsync() == PermissionStatus.Granted)
                    return PermissionStatus.Granted;
                return await Platform.RequestAsync(RequiredPermissions);
            }
        }

        public class LocationAlways : BasePlatformPermission
        {
            public override string[] RequiredPermissions => new[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessBackgroundLocation };
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => new TPermission().RequestAsync();
    }
}
