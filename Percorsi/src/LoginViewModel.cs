/*
 * Backs a login screen: an acknowledgement step flips a pair of visibility flags, then the login
 * command asks ServicePercorsi for a token, stores the token and profile in Settings, and
 * broadcasts a logged-in message. IsBusy is raised while the login runs.
 */
using System;
using System.Windows.Input;
using System.Threading;
using System.Net.Http;


using Xamarin.Essentials;

using Xamarin.Forms;

using System.Net.Http.Headers;

using Newtonsoft.Json;




using Percorsi.Helpers;




namespace Percorsi
{
	public class LoginViewModel : BaseViewModel
	{
		private string _userName;
		private string _password;

		private bool _userAcknoledge;
		private bool _userNotAcknoledge;
		public LoginViewModel()
		{
			Title = "Percorsi";
			CommandLogin = new Command(Login);
			CommandQuit = new Command(Esci);
			CommandContinua = new Command(Continua);
			// Starts with acknowledgement pending, so UserNotAcknoledge is true and UserAcknoledge
			// false.
			_userNotAcknoledge = true;

        }

        public ICommand CommandLogin { get; private set; }

        public string UserName
        {
            get { return _userName; }
            set { SetProperty(ref _userName, value); }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

		public bool UserAcknoledge
		{
			get { return _userAcknoledge; }
			// Keeps the opposite flag in step, but raises no change notification.
			set { _userAcknoledge = value; _userNotAcknoledge = !value;}
		}
        public bool UserNotAcknoledge
        {
            get { return _userNotAcknoledge; }
            set { _userNotAcknoledge = value;}
        }

		public ICommand CommandQuit { get; private set; }
		public ICommand CommandContinua { get; private set; }

		private void Esci()
		{
		    DeviceService.CloseApp();
		}

		private void Continua()
		{

			UserAcknoledge = true;
			// Both notifications are raised here because the setter raises none and both flags
			// change.
			OnPropertyChanged(nameof(UserAcknoledge));
			OnPropertyChanged(nameof(UserNotAcknoledge));
		}

		
		private async void Login()
		{
			IsBusy = true;
			ServiceToken token = await ServicePercorsi.UserLogin(UserName, Password);
			// A null token leaves Settings untouched and sends no message; only IsBusy is reset.
			if (token != null)
			{


				Settings.ServiceToken = token;
				Settings.UserProfile = await ServicePercorsi.UserGetProfile();
				MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_LoggedIn);
			}
			IsBusy = false;
		}
	}

}
