/*
 * Drives the checkpoint list of one user route and its Start and Cancel buttons. Assigning
 * UserPath rebuilds the rows, pairing each route checkpoint with the user's record of the same
 * name, and refreshes the buttons. Start checks the location service and the always-on permission,
 * then marks the route in progress, saves the route cache and broadcasts the state change and a
 * request to begin monitoring. Cancel reverses the state and asks for monitoring to stop. Both
 * commands share one predicate over ServicePercorsi.Paths, while the route's times and status
 * decide which button is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Percorsi.Models;
using UserPathStateMachineEnum = Percorsi.Models.Common.UserPathStateMachineEnum;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Percorsi
{
	public class CheckPointsViewModel : BaseViewModel
	{

        private List<CheckPointViewModel> _items;
        public List<CheckPointViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                SetProperty(ref _items, value, nameof(Items));
            }
        }


        private UserPath _userPath;

        public UserPath UserPath
        {
            get
            {
                return _userPath;
            }
            set
            {
                // The field is set before the rebuild because RefreshUI and the visibility getters
                // read _userPath.
                _userPath = value;
                OnPropertyChanged(nameof(UserPath));
                // aggiornare items
                var items = new List<CheckPointViewModel>();
                // With no route or no checkpoints the list is emptied, the selection cleared and the
                // buttons refreshed before returning, so nothing of the previous route stays.
                if (_userPath == null || _userPath.Path == null || _userPath.Path.Checkpoints == null)
                {
                    Items = items;
                    SelectedCheckPoint = null;
                    RefreshUI();
                    return;
                }
                foreach (var checkpoint in _userPath.Path.Checkpoints)
                {
                    // Rows are matched by Name, and only the first user record with that name is
                    // used. For example, a route A, B, C with a user record named B gives three
                    // rows, of which only B shows as done. When UserCheckpoints is null, every row
                    // shows as to-do.
                    items.Add(new CheckPointViewModel(checkpoint, _userPath.UserCheckpoints == null ? null : _userPath.UserCheckpoints.Where(i => i.Name == checkpoint.Name).FirstOrDefault()));
                }
                Items = items;
                // The selection is cleared after every rebuild, as it is on the empty path above.
                SelectedCheckPoint = null;
                RefreshUI();
            }
        }

        /// <summary>
        /// ChangeCanExecute makes the bound buttons query the shared predicate again. The three
        /// computed properties have no backing fields, so they are notified by hand. This must run
        /// after any change to _userPath's times or status.
        /// </summary>
        private void RefreshUI()
        {
            // Aggiornamento pulsanti
            CommandStart.ChangeCanExecute();
            CommandCancel.ChangeCanExecute();
            OnPropertyChanged(nameof(IsStartVisible));
            OnPropertyChanged(nameof(IsCancelVisible));
            // StartBackgroundColor itself calls CommandStart.CanExecute, so it is notified
            // together with the command.
            OnPropertyChanged(nameof(StartBackgroundColor));
        }

        private CheckPointViewModel _selectedCheckPoint;
        public CheckPointViewModel SelectedCheckPoint
        {
            get
            {
                return _selectedCheckPoint;
            }
            set
            {
                // The value is never stored, so the getter always returns null; the change
                // notification is raised on the main thread only.
                // aggiornamento triggerato
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.OnPropertyChanged(nameof(this.SelectedCheckPoint));
                });
            }
        }

        // Costruttore
        public CheckPointsViewModel()
        {
            // Both commands use the same predicate, so they are enabled or disabled together;
            // IsStartVisible and IsCancelVisible decide which of the two is shown.
            CommandStart = new Command(Start, CanExecute);
            CommandCancel = new Command(Cancel, CanExecute);
        }

        /// <summary>
        /// Inizia il percorso
        /// </summary>
        private async void Start()
        {
            // Any exception from the dialogs, the permission calls or the cache save is sent as a
            // Message_Error broadcast instead of leaving this async void method.
            try
            {

                #region Test Verifica autorizzazioni

                // Localizzazione
                if (!DeviceService.IsLocationServiceEnabled)
                {
                    await DialogHelper.AlertAsync("Servizio di localizzazione non abilitato!\r\nAndare in IMPOSTAZIONI, abilitare la LOCALIZZAZIONE quindi autorizzare l'App per accesso SEMPRE\r\nSenza questa autorizzazione non è possibile rilevare i CheckPoints.", "Errore", App.Current.MainPage.Navigation);
                    DeviceService.OpenLocationSettings();
                    return;
                }

                // check
                var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();

                // Request
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<Permissions.LocationAlways>();
                }

                if (status == PermissionStatus.Granted)
                {
                    // Permesso concesso. Se iOS verificare che Autorizzazione sia "Sempre" e non altro
                    if (Device.RuntimePlatform == Device.iOS && DeviceService.AuthorizationType != LocationAuthorizationType.AuthorizedAlways)
                    {
                        await DialogHelper.AlertAsync("Non hai selezionato Consenti sempre per la autorizzazione alla tua posizione!", "Info", App.Current.MainPage.Navigation);
                        DeviceService.OpenAppSettings();
                    }
                    else
                    {
                        var confirmed = await DialogHelper.ShowAsync("Vuoi iniziare il percorso usando checkpoint?", "Conferma", App.Current.MainPage.Navigation);
                        if (confirmed)
                        {
                            // Setting BeginTime hides Start and, while EndTime is unset, shows
                            // Cancel. RefreshUI runs right after so the buttons swap, and the
                            // cache is written before the two broadcasts.
                            _userPath.BeginTime = DateTime.Now;
                            _userPath.Status = UserPathStateMachineEnum.IsInProgress;
                            RefreshUI();
                            //salva cache e invia al Tracker
                            await CacheProvider.PathsCache(ServicePercorsi.Paths);
                            MessagingCenter.Send<MessageBroadcaster, UserPath>(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, _userPath);
                            // avviare scansione di ricerca checkpoint
                            MessagingCenter.Send<MessageBroadcaster, Percorsi.Models.Path>(MessageBroadcaster.Instance, MessageKeys.Message_StartMonitoringPath, _userPath.Path);
                        }
                    }
                }
                else
                {
                    MessagingCenter.Send<MessageBroadcaster, string>(MessageBroadcaster.Instance, MessageKeys.Message_Error, "Localizzazione non abilitata.\r\nAbilitare nel dispositivo la localizzazione per questa app (sempre, anche in background) e poi riprovare.");
                }

                #endregion
            }
            catch (Exception e)
            {
                MessagingCenter.Send<MessageBroadcaster, string>(MessageBroadcaster.Instance, MessageKeys.Message_Error, e.Message);
            }
        }

        private bool CanExecute()
        {
            // A route counts as running when its BeginTime is set and its EndTime is still
            // MinValue. The current route is excluded, so its own run does not disable its Cancel.
            // For example, if route X is running and this view shows route Y, both commands are
            // disabled and Start turns light gray.
            var userPath = ServicePercorsi.Paths.Where(p => p != _userPath && p.BeginTime != DateTime.MinValue && p.EndTime == DateTime.MinValue).FirstOrDefault();
            if (userPath == null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }



        public Color StartBackgroundColor
        {
            get
            {
                // This evaluates the shared predicate at the time of reading; the parameterless
                // predicate ignores the null argument.
                if (CommandStart.CanExecute(null))
                {
                    return Color.Green;
                }
                else
                {
                    return Color.LightGray;
                }
            }
        }


        private async void Cancel()
        {
            // Unlike Start, cancelling needs no location checks, only the user's confirmation.
            var confirmed = await DialogHelper.ShowAsync("Vuoi annullare questo percorso?", "Conferma", App.Current.MainPage.Navigation);
            if (confirmed)
            {
                // Resetting BeginTime and setting the status to IsNew brings the Start button
                // back. The rows in Items were built earlier, so they keep their colours until
                // UserPath is assigned again.
                _userPath.BeginTime = DateTime.MinValue;
                _userPath.UserCheckpoints?.Clear();
                _userPath.Status = UserPathStateMachineEnum.IsNew;
                RefreshUI();
                //salva cache e invia al Tracker
                await CacheProvider.PathsCache(ServicePercorsi.Paths);
                MessagingCenter.Send<MessageBroadcaster, UserPath>(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, _userPath);
                // interrompere scansione di ricerca checkpoint
                MessagingCenter.Send<MessageBroadcaster, Percorsi.Models.Path>(MessageBroadcaster.Instance, MessageKeys.Message_StopMonitoringPath, _userPath.Path);
            }
        }



        public bool IsStartVisible
        {
            get
            {
                // Start is shown only for a route that has not begun and is neither sent nor
                // completed; a null route hides it.
                if (_userPath != null && _userPath.BeginTime == DateTime.MinValue && _userPath.Status != UserPathStateMachineEnum.IsSent && _userPath.Status != UserPathStateMachineEnum.IsCompleted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsCancelVisible
        {
            get
            {
                // Cancel is shown only between begin and end, with the same status exclusions. For
                // example, with BeginTime set, EndTime at MinValue and the status IsInProgress,
                // Cancel is shown and Start is hidden.
                if (_userPath != null && _userPath.BeginTime != DateTime.MinValue && _userPath.EndTime == DateTime.MinValue && _userPath.Status != UserPathStateMachineEnum.IsSent && _userPath.Status != UserPathStateMachineEnum.IsCompleted)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
		/// Command "Start"
		/// </summary>
		public Command CommandStart { get; private set; }
        /// <summary>
        /// Command "Abort"
        /// </summary>
        public Command CommandCancel { get; private set; }

    }
}
