using Percorsi.Models;
using System;
using Xamarin.Forms;

namespace Percorsi
{
    /// <summary>
    ///     ViewModel per la visualizzazione e gestione in tempo
    ///     reale del QRCode del percorso dell'utente
    /// </summary>
    public class QRCodeViewModel : BaseViewModel
    {
        /// <summary>
        /// Null until UserPath is assigned. Start, Stop and Cancel read it without a check, so a
        /// path must be set before any command runs.
        /// </summary>
        private UserPath _userPath;

        /// <summary>
        ///     Costruttore
        /// </summary>
        public QRCodeViewModel()
        {
            CommandStart = new Command(Start, CanExecute);
            CommandStop = new Command(Stop, CanExecute);
            CommandCancel = new Command(Cancel, CanExecute);
        }

        /// <summary>
        ///     Comando esecuzione percorso
        /// </summary>
        private async void Start()
        {
            bool confirmed = await DialogHelper.ShowAsync("Vuoi iniziare il percorso usando checkpoint?", "Conferma", Application.Current.MainPage.Navigation);

            if (confirmed)
            {
                // DateTime.MinValue in BeginTime or EndTime means "not set". The visibility
                // getters derive the whole state from these two values.
                _userPath.BeginTime = DateTime.Now;
                // A path started again after it was finished loses its old end time.
                _userPath.EndTime = DateTime.MinValue;
                // The UI refreshes before the cache write, so the buttons update without waiting
                // for it.
                RefreshUI();
                // Writes the whole ServicePercorsi.Paths collection to the cache, not only this
                // path.
                await CacheProvider.PathsCache(ServicePercorsi.Paths);

                // Sent only after the cache write has completed, so subscribers that read the
                // cache find the new state.
                MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, _userPath);
            }
        }

        /// <summary>
        ///     Comando che chiude il percorso
        /// </summary>
        private async void Stop()
        {
            bool confirmed = await DialogHelper.ShowAsync("Vuoi chiudere il percorso?", "Conferma", Application.Current.MainPage.Navigation);

            if (confirmed)
            {
                _userPath.EndTime = DateTime.Now;
                RefreshUI();
                await CacheProvider.PathsCache(ServicePercorsi.Paths);

                MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, _userPath);
            }
        }

        /// <summary>
        ///     Determina se il comando è eseguibile.
        /// </summary>
        /// <returns></returns>
        private bool CanExecute()
        {
            return true;
        }


        /// <summary>
        ///     Comando per annullare il percorso.
        /// </summary>
        private async void Cancel()
        {
            bool confirmed = await DialogHelper.ShowAsync("Vuoi annullare questo percorso?", "Conferma", Application.Current.MainPage.Navigation);

            if (confirmed)
            {
                // Resetting BeginTime is what marks the path as not started. EndTime is left
                // unchanged.
                _userPath.BeginTime = DateTime.MinValue;
                RefreshUI();
                await CacheProvider.PathsCache(ServicePercorsi.Paths);

                MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, _userPath);
            }
        }

        /// <summary>
        ///     Getter & Setter percorso
        /// </summary>
        public UserPath UserPath
        {
            get => _userPath;
            set
            {
                // The UI refreshes only when SetProperty returns true, so assigning the same value
                // again raises nothing.
                if (SetProperty(ref _userPath, value, nameof(UserPath)))
                {
                    RefreshUI();
                }
            }
        }

        /// <summary>
        ///     Esegue una fase di aggiornamento UI.
        /// </summary>
        private void RefreshUI()
        {
            // CanExecute is re-queried before StartBackgroundColor is raised, because that colour
            // reads CanExecute.
            CommandStart.ChangeCanExecute();
            CommandCancel.ChangeCanExecute();
            CommandStop.ChangeCanExecute();
            OnPropertyChanged(nameof(IsStartVisible));
            OnPropertyChanged(nameof(IsCancelVisible));
            OnPropertyChanged(nameof(StartBackgroundColor));
        }


        /// <summary>
        ///     Comando che esegue il percorso
        /// </summary>
        public Command CommandStart { get; private set; }


        /// <summary>
        ///     Comando che annulla l'esecuzione del percorso
        /// </summary>
        public Command CommandCancel { get; private set; }

        /// <summary>
        ///     Comando che conclude l'esecuzione del percorso
        /// </summary>
        public Command CommandStop { get; private set; }

        /// <summary>
        ///     Determina se mostrare il comando start
        /// </summary>
        public bool IsStartVisible
        {
            get
            {
                // Start is shown when the path is not started (BeginTime unset) or finished (both
                // set). It is hidden while running or when there is no path.
                if (_userPath != null && (_userPath.BeginTime == DateTime.MinValue ||
                                         (_userPath.BeginTime != DateTime.MinValue && _userPath.EndTime != DateTime.MinValue)))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        ///     Determina se mostrare il comando cancel
        /// </summary>
        public bool IsCancelVisible
        {
            get
            {
                // Shown only while running: started and not ended. For a non-null path this is
                // always the opposite of IsStartVisible.
                if (_userPath != null && _userPath.BeginTime != DateTime.MinValue && _userPath.EndTime == DateTime.MinValue)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        ///     Getter colore di background del comando start.
        /// </summary>
        public Color StartBackgroundColor
        {
            get
            {
                // The colour follows command availability, not the IsStartVisible or
                // IsCancelVisible flags.
                if (CommandStart.CanExecute(null) || CommandStop.CanExecute(null))
                {
                    return Color.Green;
                }
                return Color.LightGray;
            }
        }
    }
}
