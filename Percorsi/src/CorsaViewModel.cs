/*
 * Presents the details of one user route as display strings and offers two commands that broadcast
 * a switch between checkpoint mode and QR code mode. Setting UserPath raises change notifications
 * for every derived string. Each string is computed from the route's Path on every read and is
 * null when the route or its Path is missing. The mode commands keep no state and only send
 * Message_ChangePathMode, with true for QR code and false for checkpoints.
 */
using System.Windows.Input;
using Percorsi;
using Percorsi.Models;
using Xamarin.Forms;

namespace Percorsi
{
	public class CorsaViewModel : BaseViewModel
    {
        public ICommand CommandCheckpoints { get; }
        public ICommand CommandQrCode { get; }

        private UserPath _userPath;

        public CorsaViewModel()
        {
            CommandCheckpoints = new Command(() => { ChangeMode(false); });
            CommandQrCode = new Command(() => { ChangeMode(true); });
        }

        private void ChangeMode(bool useQRCode)
        {
            // The boolean flag is the only payload, and the subscribers decide what the mode
            // change does.
            MessagingCenter.Send<MessageBroadcaster, bool>(MessageBroadcaster.Instance, MessageKeys.Message_ChangePathMode, useQRCode);
        }

        public UserPath UserPath
        {
            get
            {
                return _userPath;
            }
            set
            {

                // The derived properties have no backing fields, so each one is notified here, but
                // only when SetProperty returns true.
                if (SetProperty(ref _userPath, value, nameof(UserPath)))
                {
                    this.OnPropertyChanged(nameof(Lunghezza));
                    this.OnPropertyChanged(nameof(PendenzaMedia));
                    this.OnPropertyChanged(nameof(PendenzaMassima));
                    this.OnPropertyChanged(nameof(Dislivello));
                    this.OnPropertyChanged(nameof(CittaPartenza));
                    this.OnPropertyChanged(nameof(CittaArrivo));
                    this.OnPropertyChanged(nameof(AnnoDiValidita));
                    this.OnPropertyChanged(nameof(RapportoConsigliato));

                }
            }
        }

        public string Lunghezza
        {
			get
			{
                if (_userPath != null && _userPath.Path != null)
                {
                    // The unit is appended as text, and interpolation formats the number with the
                    // current culture; for example, a Length of 12.5 becomes "12.5 km", or "12,5
                    // km" under an Italian culture.
                    return $"{_userPath.Path.Length} km";
                }
                else
				{
                    return  null;
                }
			}
        }

        public string PendenzaMedia
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    // A space comes before the percent sign, so a value of 7 is shown as "7 %".
                    return $"{_userPath.Path.AverageSlope} %";
                }
                else
                {
                    return null;
                }
            }
        }

        public string PendenzaMassima
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    return $"{_userPath.Path.MaximumSlope} %";
                }
                else
                {
                    return null;
                }
            }
        }

        public string Dislivello
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    // The elevation is shown in metres, so a value of 350 becomes "350 m".
                    return $"{_userPath.Path.Elevation} m";
                }
                else
                {
                    return null;
                }
            }
        }

        public string CittaPartenza
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    // The city string is passed through unchanged and may itself be null.
                    return _userPath.Path.CittaPartenza;
                }
                else
                {
                    return null;
                }
            }
        }

        public string CittaArrivo
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    return _userPath.Path.CittaArrivo;
                }
                else
                {
                    return null;
                }
            }
        }

        public string RapportoConsigliato
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    return _userPath.Path.RapportoConsigliato;
                }
                else
                {
                    return null;
                }
            }
        }

        public string AnnoDiValidita
        {
            get
            {
                if (_userPath != null && _userPath.Path != null)
                {
                    // The year is converted with ToString and has no unit appended.
                    return _userPath.Path.YearOfValidity.ToString();
                }
                else
                {
                    return null;
                }
            }
        }

    }
}
