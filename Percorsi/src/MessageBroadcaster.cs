/*
 * Keeps a single, lazily created MessageBroadcaster instance and a set of string keys naming app
 * messages such as login, logout, navigation, errors, sync and path or point monitoring.
 */
using Xamarin.Forms;

namespace Percorsi
{
    public class MessageBroadcaster
    {
        private static MessageBroadcaster _instance;

        private MessageBroadcaster()
        {
        }

        public static MessageBroadcaster Instance
        {
            get
            {
                // Created on the first read of Instance and returned on every later read; with the
                // constructor private, this property is how to obtain one.
                if (_instance == null)
                {
                    _instance = new MessageBroadcaster();
                }
                return _instance;
            }
        }
    }

    public class MessageKeys
    {
        public MessageKeys()
        {
        }

        public static string Message_LoggedIn = "message_loggedin";
        public static string Message_SetQty = "message_setqty";
        public static string Message_LoggedOut = "message_loggedout";
        public static string Message_NavigateTo = "message_navigateto";
        public static string Message_Error = "message_error";
        /// <summary>
        /// The value is message_syncfinished and does not follow the field name, so senders and
        /// subscribers should both refer to this field rather than typing a string.
        /// </summary>
        public static string Message_SyncStatusChanged = "message_syncfinished";
        public static string Message_ChangePathMode = "message_changepathmode";
        public static string Message_PathChangedState = "message_pathchangedstate";
        public static string Message_StartMonitoringPoints = "message_startmonitoring";
        public static string Message_StopMonitoringPoints = "message_stopmonitoring";
        public static string Message_StartMonitoringPath = "message_startmonitoringpath";
        public static string Message_StopMonitoringPath = "message_stopmonitoringpath";
        public static string Message_FiredCheckpoint = "message_firedcheckpoint";
        public static string Message_AppResume = "message_appresume";

    }
}
