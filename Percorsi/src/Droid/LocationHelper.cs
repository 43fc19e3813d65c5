/*
 * Wraps Android's GPS provider. After StartLocationUpdates, each fix reaches OnLocationChanged and
 * is passed on as a LocationChanged event, until StopLocationUpdates unregisters the helper.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;

namespace Percorsi.Droid
{
    /// <summary>
    /// Hands on the positions of Android's GPS provider through LocationChanged, from
    /// StartLocationUpdates until StopLocationUpdates.
    /// </summary>
    public class LocationHelper : Java.Lang.Object, ILocationListener
    {
        LocationManager locationManager;

        public event EventHandler<LocationChangedEventArgs> LocationChanged;

        public void StartLocationUpdates()
        {
            locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            // At most one fix per 2000 ms and a minimum distance of 0 m, so a rider standing still
            // keeps getting fixes.
            locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 2000, 0, this);
        }

        public void StopLocationUpdates()
        {
            // Null-conditional, so stopping before any start does nothing.
            locationManager?.RemoveUpdates(this);
        }

        public void OnLocationChanged(Location location)
        {
            LocationChanged?.Invoke(this, new LocationChangedEventArgs(location));
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }
    }
}
