// Plain stand-in for the Android API that the app's Android head calls (Mono.Android and
// AndroidX.Core), so that src/Droid runs unchanged on the stand-in device (StandinDevice.cs).
// Only the called members are here; what they do is handed to the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
        }
    }

    public sealed class Resource
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        Q = 29,
        R = 30
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at R (30) in this stub, unlike Android, where it reports the running device's
            /// API level. Every version check therefore sees R.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object
    {
        public Intent(Context context, Type type) { ComponentType = type; }
        public Intent(string action) { Action = action; }

        public Type ComponentType { get; }
        public string Action { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        public string PackageName => PackageManager.Manifest.Attribute("package").Value;
        public PackageManager PackageManager { get; } = new PackageManager();

        public Java.Lang.Object GetSystemService(string name)
        {
            // Any name other than "location" gives a new NotificationManager here. Android returns
            // the service named and null for a name it does not know.
            return name == LocationService ? (Java.Lang.Object)StandinDevice.Current.Locations : new NotificationManager();
        }

        public void StartActivity(Intent intent) => StandinDevice.Current.StartActivity(intent);
        public void StartService(Intent intent) => StandinDevice.Current.StartService(intent);
        public bool StopService(Intent intent) => StandinDevice.Current.StopService(intent.ComponentType);
        public Permission CheckSelfPermission(string permission) => StandinDevice.Current.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024
    }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public long LongVersionCode { get; set; }
    }

    /// <summary>Reads the package's version from the AndroidManifest.xml shipped beside the app.</summary>
    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        static XElement _manifest;

        internal static XElement Manifest => _manifest ??= XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        /// <summary>
        /// packageName and flags are ignored here. Android throws
        /// PackageManager.NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            return new PackageInfo
            {
                VersionName = manifest.Attribute(AndroidNs + "versionName").Value,
                LongVersionCode = long.Parse(manifest.Attribute(AndroidNs + "versionCode").Value)
            };
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public static class Application
    {
        public static Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        /// <summary>
        /// No permission dialog appears here, unlike Android. The device grants or refuses the
        /// permissions by its own setting and answers later through its queue.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) => StandinDevice.Current.RequestPermissions(this, permissions, requestCode);
        public void FinishAffinity() => StandinDevice.Current.Finish(this);

        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification) => StandinDevice.Current.StartForeground(this, id, notification);
        /// <summary>
        /// With false this does nothing here. On Android the service still leaves the foreground
        /// and only the notification stays.
        /// </summary>
        public void StopForeground(bool removeNotification) { if (removeNotification) StandinDevice.Current.RemoveForegroundNotification(this); }
        public void StopSelf() => StandinDevice.Current.StopService(GetType());
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }

        /// <summary>
        /// requestCode and flags are ignored here, so UpdateCurrent never updates an earlier
        /// PendingIntent: each call gives a new one. Android matches an existing PendingIntent and
        /// updates it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public int SmallIcon { get; set; }
        public PendingIntent ContentIntent { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; }
        public string Id { get; }
        public string Name { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here, and Notify below shows a notification whatever its channel. Android 8
        /// and later does not show a notification whose channel was never created.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
        public void Notify(int id, Notification notification) => StandinDevice.Current.Notifications[id] = notification;
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { _notification.ChannelId = channelId; }

            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }
            /// <summary>
            /// Returns the same object on every call, so a setter called after Build changes
            /// notifications already built. Android's build() makes a new Notification each time.
            /// </summary>
            public Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => new NotificationManager().Notify(id, notification);
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Great-circle distance in metres (haversine on the mean Earth radius).</summary>
        public float DistanceTo(Location dest)
        {
            // Works on a sphere, unlike Android's distanceTo, which measures on the WGS84
            // ellipsoid. Results can therefore differ slightly from a device's.
            const double EarthRadius = 6371008.8;
            double ToRad(double deg) => deg * Math.PI / 180;
            var dLat = ToRad(dest.Latitude - Latitude);
            var dLon = ToRad(dest.Longitude - Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(ToRad(Latitude)) * Math.Cos(ToRad(dest.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return (float)(2 * EarthRadius * Math.Asin(Math.Sqrt(a)));
        }
    }

    public class LocationChangedEventArgs : EventArgs
    {
        public LocationChangedEventArgs(Location location) { Location = location; }
        public Location Location { get; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
    }

    /// <summary>The device's location service with its one provider, the GPS.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        internal readonly List<ILocationListener> Listeners = new List<ILocationListener>();
        internal bool GpsEnabled = true;

        /// <summary>
        /// Only "gps" exists here. The network and passive providers, which Android also has,
        /// report disabled.
        /// </summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider && GpsEnabled;

        /// <summary>
        /// provider, minTimeMs and minDistanceM are ignored here: a listener receives every Fix at
        /// once. Registering the same listener again does not add a second entry.
        /// </summary>
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
        {
            if (!Listeners.Contains(listener))
                Listeners.Add(listener);
        }

        public void RemoveUpdates(ILocationListener listener) => Listeners.Remove(listener);

        internal void SetGps(bool enabled)
        {
            GpsEnabled = enabled;
            foreach (var listener in Listeners.ToList())
            {
                if (enabled) listener.OnProviderEnabled(GpsProvider);
                else listener.OnProviderDisabled(GpsProvider);
            }
        }

        internal void Fix(double latitude, double longitude)
        {
            if (!GpsEnabled)
                return;
            foreach (var listener in Listeners.ToList())
                listener.OnLocationChanged(new Location(GpsProvider) { Latitude = latitude, Longitude = longitude });
        }
    }
}
