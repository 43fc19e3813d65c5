/*
 * Reports facts about the Android device: the installed package's version and build, whether GPS
 * is on and how far location permission reaches. It can also open the app's or the location
 * settings page, or close the app. Each property asks the system again through the application
 * context, so nothing is cached.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Locations;

[assembly: Xamarin.Forms.Dependency(typeof(Percorsi.Droid.DeviceService))]
namespace Percorsi.Droid
{
    /// <summary>
    /// IDevice on Android: version and build from the package, location state from the GPS
    /// provider and the app's permissions, settings pages opened by intent, the app closed by
    /// finishing its activities.
    /// </summary>
    public class DeviceService : IDevice
    {
        static Context Context => Android.App.Application.Context;

        /// <summary>
        /// Fetched again on every access, so Version and Build each make their own package manager
        /// query.
        /// </summary>
        PackageInfo PackageInfo => Context.PackageManager.GetPackageInfo(Context.PackageName, 0);

        public string Version => PackageInfo.VersionName;

        public string Build => PackageInfo.LongVersionCode.ToString();

        public bool IsLocationServiceEnabled => ((LocationManager)Context.GetSystemService(Context.LocationService)).IsProviderEnabled(LocationManager.GpsProvider);

        public LocationAuthorizationType AuthorizationType
        {
            get
            {
                // Background access is checked first. A background grant gives AuthorizedAlways.
                // Fine location alone gives AuthorizedWhenInUse, and coarse-only or no grant gives
                // Denied.
                if (Context.CheckSelfPermission(Manifest.Permission.AccessBackgroundLocation) == Permission.Granted)
                    return LocationAuthorizationType.AuthorizedAlways;
                if (Context.CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
                    return LocationAuthorizationType.AuthorizedWhenInUse;
                return LocationAuthorizationType.Denied;
            }
        }

        public void OpenAppSettings()
        {
            OpenSettings(Android.Provider.Settings.ActionApplicationDetailsSettings);
        }

        public void OpenLocationSettings()
        {
            OpenSettings(Android.Provider.Settings.ActionLocationSourceSettings);
        }

        public void CloseApp()
        {
            Xamarin.Essentials.Platform.CurrentActivity.FinishAffinity();
        }

        static void OpenSettings(string action)
        {
            var intent = new Intent(action);
            // The application context is not an activity, and Android refuses to start an activity
            // from such a context unless NewTask is set.
            intent.AddFlags(ActivityFlags.NewTask);
            Context.StartActivity(intent);
        }
    }
}
