/*
 * Wraps one route checkpoint together with the user's record of it, if any, for display in a list
 * row. The name comes from the checkpoint, while the colour and the icon depend only on whether a
 * user record was passed in. Both references are set once in the constructor and never replaced,
 * so no change notifications are raised.
 */
using Percorsi.Models;
using Xamarin.Forms;

namespace Percorsi
{
    public class CheckPointViewModel : BaseViewModel
    {
        private Checkpoint _checkpoint;
        /// <summary>
        /// Null means the user has no record for this checkpoint; the list view model passes the
        /// first user record with the same name, or null.
        /// </summary>
        private UserCheckpoint _userCheckpoint;

        // Costruttore
        public CheckPointViewModel(Checkpoint checkpoint, UserCheckpoint userCheckpoint)
        {
            _checkpoint = checkpoint;
            _userCheckpoint = userCheckpoint;
        }


        public string Name
        {
            get
            {
                // A missing checkpoint yields a null name instead of throwing.
                if (_checkpoint != null)
                {
                    return _checkpoint.Name;
                }
                else
                {
                    return null;
                }
            }
        }

        public Color BackgroundColor
        {
            get
            {
                if (_userCheckpoint != null)
                {
                    return Color.FromRgb(35, 255, 6); // verde chiaro
                }
                else
                {
                    return Color.FromRgb(35, 180, 179); // azzurro
                }
            }
        }

        /// <summary>
		/// Nome file svg
		/// </summary>
		public string Icon
        {
            get
            {
                // The same null test as BackgroundColor picks the icon, so the colour and the icon
                // of a row always agree.
                if (_userCheckpoint != null)
                {
                    return "cp_fatto.svg";
                }
                else
                {
                    return "cp_da_fare.svg";
                }
            }
        }
    }
}
