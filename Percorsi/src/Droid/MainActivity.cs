/*
 * Starts the Android side of the app: it sets up Xamarin.Essentials, App Center analytics and
 * crash reporting, popups, Xamarin.Forms, cached images, dialogs and barcode scanning, then loads
 * the shared App. It links MessagingCenter messages to PercorsiLocationService: a start message
 * stores the route in Settings.MonitoredPath and starts the service, and either stop message
 * clears that setting and stops the service. Last, it asks for background location permission when
 * it is not yet granted.
 */
using Acr.UserDialogs;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using FFImageLoading.Forms.Platform;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Percorsi.Helpers;
using Rg.Plugins.Popup;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;

namespace Percorsi.Droid
{
    /// <summary>
    /// ConfigurationChanges covers screen size and orientation, so rotating the device does not
    /// recreate the activity, and OnCreate and its subscriptions do not run again.
    /// </summary>
    [Activity(Label = "Salite del VCO", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // This runs before the Permissions calls at the end of OnCreate, which need the
            // activity in order to show a request.
            Xamarin.Essentials.Platform.Init(this, bundle);

            AppCenter.Start("APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes));

            Popup.Init(this);

            Xamarin.Forms.Forms.Init(this, bundle);

            CachedImageRenderer.Init(false);

            UserDialogs.Init(this);

            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // The subscriptions below are made only after this call, so a start or stop message
            // sent while App is being built is not received here.
            LoadApplication(new App());

            // The route under way is monitored by the location service, which reads it from the
            // settings; the service works on its own copy of the route.
            MessagingCenter.Subscribe<MessageBroadcaster, Models.Path>(this, MessageKeys.Message_StartMonitoringPath, (s, path) =>
            {
                Settings.MonitoredPath = JsonConvert.DeserializeObject<Models.Path>(JsonConvert.SerializeObject(path));
                // The setting is written before the service starts because the service reads
                // MonitoredPath.Name for its notification and stops itself when it finds
                // MonitoredPath null.
                StartService(new Intent(this, typeof(PercorsiLocationService)));
            });
            MessagingCenter.Subscribe<MessageBroadcaster, Models.Path>(this, MessageKeys.Message_StopMonitoringPath, (s, path) => StopMonitoring());
            MessagingCenter.Subscribe<MessageBroadcaster, List<Models.Checkpoint>>(this, MessageKeys.Message_StopMonitoringPoints, (s, checkpoints) => StopMonitoring());

            // Exceptions from checking or requesting are caught here, so none escapes this async
            // void method and ends the app.
            try
            {
                PermissionStatus statusLocationAlways = await Xamarin.Essentials.Permissions.CheckStatusAsync<Permissions.LocationAlways>();

                if ((statusLocationAlways != PermissionStatus.Granted))
                {
                    statusLocationAlways = await Xamarin.Essentials.Permissions.RequestAsync<Permissions.LocationAlways>();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// MonitoredPath is cleared before the service stops. A location update that arrives in
        /// between makes the service stop itself instead of recording a checkpoint.
        /// </summary>
        void StopMonitoring()
        {
            Settings.MonitoredPath = null;
            StopService(new Intent(this, typeof(PercorsiLocationService)));
        }

        protected override async void OnResume()
        {
            base.OnResume();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Passing the results to Xamarin.Essentials lets the RequestAsync awaited in OnCreate
        /// complete with the user's answer.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
