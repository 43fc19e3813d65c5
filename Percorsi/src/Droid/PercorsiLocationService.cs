/*
 * Runs as an Android foreground service that follows the device position against the checkpoints
 * of the route stored in Settings.MonitoredPath. OnCreate subscribes to LocationHelper and starts
 * updates, and OnStartCommand shows the foreground notification. Each update checks the
 * checkpoints in list order. The first checkpoint in range that passes the order rules is marked
 * fired, recorded in Settings.UserCheckpoints, sent as Message_FiredCheckpoint and shown in the
 * notification. The service clears the route and stops when every checkpoint has fired, and also
 * stops when it finds no route.
 */
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Percorsi.Helpers;
using Percorsi.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using static Android.Resource;

namespace Percorsi.Droid
{
    [Service(Label = "PercorsiLocationService")]
    [IntentFilter(new string[] { "it.garmetor.PercorsiLocationService" })]
    public class PercorsiLocationService : Service
    {
        // StartForeground and UpdateNotification use the same id, so each update replaces the
        // foreground notification instead of adding a second one.
        const int NotificationID = 1446;

        PendingIntent pendingIntent;

        IBinder binder;

        LocationHelper locationHelper;

        public override void OnCreate()
        {
            locationHelper = new LocationHelper();
            locationHelper.LocationChanged += LocationHelper_OnLocationChanged;

            locationHelper.StartLocationUpdates();

            pendingIntent = PendingIntent.GetActivity(this, 0, new Intent(this, typeof(MainActivity)), PendingIntentFlags.UpdateCurrent);
            base.OnCreate();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // On Android 8 and later the notification title reads MonitoredPath.Name, so the route
            // must already be stored when the service is started.
            StartForeground(NotificationID, GetNotification("Inizio percorso..."));

            // Sticky lets Android recreate the service after killing it and call this again. The
            // intent is not read here.
            return StartCommandResult.Sticky;
        }

        Notification GetNotification(string content)
        {
            // From Android 8 a notification needs a channel. Creating one that already exists with
            // the same values has no effect, so repeating this on every call is harmless.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationManager mNotificationManager = (NotificationManager)GetSystemService(NotificationService);
                NotificationChannel mChannel = new NotificationChannel("PERCORSI_CHANNEL", "Percorsi", NotificationImportance.Default);
                mNotificationManager.CreateNotificationChannel(mChannel);

                return new NotificationCompat.Builder(this, "PERCORSI_CHANNEL")
                            .SetContentTitle(Helpers.Settings.MonitoredPath.Name)
                            .SetContentText(content)
                            .SetSmallIcon(2131165315)
                            .SetContentIntent(pendingIntent)
                            .Build();
            }
            else
            {
                return new NotificationCompat.Builder(this)
                                .SetContentTitle("Percorsi")
                                .SetContentText(content)
                                .SetSmallIcon(2131165315)
                                .SetContentIntent(pendingIntent)
                                .Build();
            }
        }

        // Example for checkpoints [S, A, F] with none fired: a position only inside A is ignored,
        // because the start has not fired. A position inside S fires S. A later position inside
        // both S and A skips S and fires A. A position inside F then fires F, because two
        // checkpoints have fired. With all three fired, the route is cleared and the service
        // stops.
        void LocationHelper_OnLocationChanged(object sender, Android.Locations.LocationChangedEventArgs args)
        {
            // Solo in caso di errori o di percorso già verificato
            if (Helpers.Settings.MonitoredPath == null)
            {
                StopSelf();
                return;
            }

            // The first checkpoint is treated as the start and the last as the finish. First() and
            // Last() throw if the list is empty.
            var checkpoints = Helpers.Settings.MonitoredPath.Checkpoints;

            var start = checkpoints.First();
            var finish = checkpoints.Last();
            var startFired = start.IsFired;

            foreach (var checkpoint in checkpoints)
            {
                var checkpointLocation = new Android.Locations.Location(checkpoint.Name)
                {
                    Latitude = checkpoint.Latitude,
                    Longitude = checkpoint.Longitude,
                };

                // DistanceTo returns metres, so Radius is compared as a distance in metres.
                float distance = args.Location.DistanceTo(checkpointLocation);

                if (distance <= checkpoint.Radius)
                {
                    if (!startFired)
                    {
                        // Il partecipante deve iniziare dallo start
                        if (start.Id != checkpoint.Id)
                        {
                            // The start is first in the list and is tested first. So reaching this
                            // break means the position was outside the start's radius, and the
                            // whole scan ends.
                            break;
                        }
                    }
                    else
                    {
                        // Le rilevazioni avvenute consecutivamente nello stesso checkpoint
                        if (checkpoint.Id == start.Id || checkpoint.IsFired)
                        {
                            // Skipping the start and the checkpoints already recorded lets a position
                            // inside both one of them and another checkpoint reach that other checkpoint.
                            continue;
                        }

                        // Se il partecipante riesce a fare lo START a fine percorso ma non ha raggiunto tutti i checkpoint
                        // deve fare il finish per completarlo parzialmente
                        if (checkpoint.Id == finish.Id
                            && checkpoints.Where(p => p.IsFired).Count() < 2)
                        {
                            // The finish counts only once at least two checkpoints (the start and
                            // one more) have fired. Otherwise the update is dropped without a
                            // record.
                            return;
                        }
                    }

                    // This runs before the completion check below sets MonitoredPath to null,
                    // because GetNotification reads MonitoredPath.Name.
                    UpdateNotification(checkpoint);

                    checkpoint.IsFired = true;
                    Helpers.Settings.MonitoredPath = Helpers.Settings.MonitoredPath; //per trigger modifiche
                    var item = new UserCheckpoint
                    {
                        FiredLatitude = args.Location.Latitude,
                        FiredLongitude = args.Location.Longitude,
                        Id = checkpoint.Id,
                        Sequence = checkpoint.Sequence,
                        FiredAt = DateTime.Now,
                        Name = checkpoint.Name
                    };

                    Helpers.Settings.UserCheckpoints.Add(item);
                    // The list is changed in place by Add, and assigning it back sends it through
                    // the setter in the same way as MonitoredPath above.
                    Helpers.Settings.UserCheckpoints = Helpers.Settings.UserCheckpoints;

                    MessagingCenter.Send<MessageBroadcaster, UserCheckpoint>(MessageBroadcaster.Instance, MessageKeys.Message_FiredCheckpoint, item);

                    // Controlla condizioni a fine percorso per:
                    // - Completato
                    if (Helpers.Settings.MonitoredPath.Checkpoints.Where(p => p.IsFired == false).Count() == 0)
                    {
                        Helpers.Settings.MonitoredPath = null;
                        this.StopSelf();
                    }

                    // The loop stops after one checkpoint fires, so a single update records at
                    // most one checkpoint.
                    break;
                }
            }
        }

        // A new binder is made on every bind, and each one returns this same service instance.
        public override IBinder OnBind(Intent intent)
        {
            binder = new LocationServiceBinder(this);
            return binder;
        }

        void UpdateNotification(Checkpoint checkpoint)
        {
            var manager = NotificationManagerCompat.From(this);

            manager.Notify(NotificationID, GetNotification(checkpoint.Name + " è stato raggiunto"));
        }

        // StopForeground(true) also removes the notification. The handler is detached before
        // updates stop, so no late update reaches it.
        public override void OnDestroy()
        {
            StopForeground(true);

            locationHelper.LocationChanged -= LocationHelper_OnLocationChanged;
            locationHelper.StopLocationUpdates();

            base.OnDestroy();
        }
    }

    /// <summary>
    /// Lets a client that binds in the same process reach the running PercorsiLocationService
    /// instance directly.
    /// </summary>
    public class LocationServiceBinder : Binder
    {
        private readonly PercorsiLocationService service;

        public LocationServiceBinder(PercorsiLocationService service)
        {
            this.service = service;
        }

        public PercorsiLocationService GetLocationService()
        {
            return service;
        }
    }
}
