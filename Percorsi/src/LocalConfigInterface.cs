/*
 * Abstracts device details for shared code: app version and build, whether location is on and at
 * what authorization level, and actions that open settings or close the app.
 */
using System;
using Xamarin.Forms;
using Percorsi.Models;

namespace Percorsi
{
    public interface IDevice
    {
        string Version { get; }
        string Build { get; }

        bool IsLocationServiceEnabled { get; }

        LocationAuthorizationType AuthorizationType { get; }

        void OpenAppSettings();

        void OpenLocationSettings();

        void CloseApp();
    }

    public enum LocationAuthorizationType
    {
        NotDetermined,
        Restricted,
        Denied,
        AuthorizedAlways,
        AuthorizedWhenInUse
    }
}
