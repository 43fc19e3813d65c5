using System.Collections.Generic;
using Newtonsoft.Json;
using Percorsi.Models;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Percorsi.Helpers
{
    /// <summary>
    ///     This is the Settings static class that can be used in your Core solution or in any
    ///     of your client applications. All settings are laid out the same exact way with getters
    ///     and setters.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        ///     Chiave saving/reading utente.
        /// </summary>
        private const string UserKey = "user_key";

        /// <summary>
        ///     Utente del servizio
        /// </summary>
        private static UserProfile _userProfile;

        /// <summary>
        ///     Chiave saving/reading token del servizio.
        /// </summary>
        private const string ServiceTokenKey = "servicetoken_key";

        /// <summary>
        ///     Token del servizio
        /// </summary>
        private static ServiceToken _serviceToken;

        /// <summary>
        ///     Chiave saving/reading percorso monitorato.
        /// </summary>
        private const string MonitoredPathKey = "monitoredpath_key";

        /// <summary>
        ///     Percorso monitorato.
        /// </summary>
        private static Models.Path _monitoredPath;

        /// <summary>
        ///     Chiave saving/reading lista id checkpoint.
        /// </summary>
        private const string CheckpointsKey = "checkpoints_key";

        /// <summary>
        ///     Lista checkpoint percorso monitorato.
        /// </summary>
        private static List<UserCheckpoint> _userCheckpoints;

        /// <summary>
        ///     Gets the shared implementation for cross platform Settings
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }


        /// <summary>
        ///     Caching utente servizio
        /// </summary>
        public static UserProfile UserProfile
        {
            get
            {
                // Storage is read only while the field is null, so a missing key is looked up
                // again on every get until a value is set.
                if (_userProfile == null)
                {
                    string value = AppSettings.GetValueOrDefault(UserKey, null);
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Malformed stored JSON makes JsonConvert throw, and the exception reaches
                        // the caller of the getter.
                        _userProfile = JsonConvert.DeserializeObject<UserProfile>(value);
                    }
                }
                return _userProfile;
            }
            set
            {
                _userProfile = value;
                // Null removes the key instead of storing a serialized null, so the next get also
                // returns null.
                if (value == null)
                {
                    AppSettings.Remove(UserKey);
                    return;
                }
                // The object is serialized at assignment time. Later changes to its properties are
                // not saved until it is assigned again.
                AppSettings.AddOrUpdateValue(UserKey, JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        ///     Caching Token servizio
        /// </summary>
        public static ServiceToken ServiceToken
        {
            get
            {
                if (_serviceToken == null)
                {
                    string value = AppSettings.GetValueOrDefault(ServiceTokenKey, null);
                    if (!string.IsNullOrEmpty(value))
                    {
                        _serviceToken = JsonConvert.DeserializeObject<ServiceToken>(value);
                    }
                }
                return _serviceToken;
            }
            set
            {
                _serviceToken = value;
                if (value == null)
                {
                    AppSettings.Remove(ServiceTokenKey);
                    return;
                }
                AppSettings.AddOrUpdateValue(ServiceTokenKey, JsonConvert.SerializeObject(value));
            }
        }

        /// <summary>
        ///     Caching percorso monitorato
        /// </summary>
        public static Models.Path MonitoredPath
        {
            get
            {
                if (_monitoredPath == null)
                {
                    string value = AppSettings.GetValueOrDefault(MonitoredPathKey, null);
                    if (!string.IsNullOrEmpty(value))
                    {
                        _monitoredPath = JsonConvert.DeserializeObject<Models.Path>(value);
                    }
                }
                return _monitoredPath;
            }
            set
            {
                _monitoredPath = value;
                if (value == null)
                {
                    AppSettings.Remove(MonitoredPathKey);
                    return;
                }
                AppSettings.AddOrUpdateValue(MonitoredPathKey, JsonConvert.SerializeObject(value));
            }
        }


        /// <summary>
        ///     Caching lista checkpoint monitora
        /// </summary>
        public static List<UserCheckpoint> UserCheckpoints
        {
            get
            {
                // Unlike the other properties, a missing or empty stored value yields a new empty
                // list instead of null.
                if (_userCheckpoints == null)
                {
                    string value = AppSettings.GetValueOrDefault(CheckpointsKey, null);
                    if (!string.IsNullOrEmpty(value))
                    {
                        _userCheckpoints = JsonConvert.DeserializeObject<List<UserCheckpoint>>(value);
                    }
                    else
                    {
                        // This empty list is kept only in memory. Items added to it are not saved
                        // until the list is assigned through the setter.
                        _userCheckpoints = new List<UserCheckpoint>();
                    }
                }
                return _userCheckpoints;
            }
            set
            {
                _userCheckpoints = value;
                if (value == null)
                {
                    // After null is assigned, the next get returns a fresh empty list, not null.
                    AppSettings.Remove(CheckpointsKey);
                    return;
                }
                AppSettings.AddOrUpdateValue(CheckpointsKey, JsonConvert.SerializeObject(value));
            }
        }
    }
}
