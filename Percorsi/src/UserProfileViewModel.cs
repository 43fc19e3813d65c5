/*
 * Supplies the profile page with text read from the stored user profile, plus a logout command.
 * Each text property yields null when no profile is stored. Logging out asks for confirmation
 * first. It then clears the service token, the profile, the in-memory paths and the on-disk cache,
 * and broadcasts a logged-out message.
 */
using System;
using System.Windows.Input;
using Percorsi.Helpers;
using Xamarin.Forms;

namespace Percorsi
{
    public class UserProfileViewModel : BaseViewModel
    {
        public ICommand CommandLogout { get; }

        public string Name => Settings.UserProfile?.Name;

        public string MemberSince => Settings.UserProfile?.MemberSince.ToString();
 
        public string Credits => Settings.UserProfile?.Credits.ToString();

        public string YearOfValidity => Settings.UserProfile?.YearOfValidity.ToString();

        public string PhoneNumber => Settings.UserProfile?.PhoneNumber;

        public UserProfileViewModel()
        {
            Title = "Profilo utente";
            CommandLogout = new Command(() => Logout());
        }

        /// <summary>
        /// Being async void, this is started by the command without being awaited, so the command
        /// returns before the dialog is answered.
        /// </summary>
        private async void Logout()
        {
            //Cancella Credenziali nelle setting
            //Cancella il profilo utente
            //Carica il login
            bool response = await DialogHelper.ShowAsync("Sei sicuro che vuoi uscire?", "Conferma", Xamarin.Forms.Application.Current.MainPage.Navigation);
            // If the user declines, nothing is cleared.
            if (response)
            {
                Settings.ServiceToken = null;
                Settings.UserProfile = null;
                ServicePercorsi.Paths = null;

                CacheProvider.ClearCache();
                ServicePercorsi.Paths = null;
                MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_LoggedOut);
            }
        }
    }
}
