/*
 * Drives the home screen. Its commands open the paths list or the user profile, upload finished
 * user paths, and download paths with their images. DataSend loads the cached user paths and picks
 * those ready to send. It posts each one through ServicePercorsi, marks the ones that succeed, and
 * writes the whole list back to the cache. DataReceive fetches the server paths, caches two images
 * per path, and merges them with the cached user progress before storing the result in
 * ServicePercorsi.Paths and the cache. Both operations share one progress dialog field that
 * DisposeProgress tears down, and both set IsBusy around their work.
 */
using Percorsi.Helpers;
using Percorsi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Percorsi.Models.Common;
using UserPathStateMachineEnum = Percorsi.Models.Common.UserPathStateMachineEnum;
using Microsoft.AppCenter.Analytics;

namespace Percorsi
{
    public class HomeViewModel : BaseViewModel
    {
        /// <summary>
        /// Shared by send and receive and created only when null, so the dialog shows the title of
        /// whichever operation created it. DisposeProgress resets it to null so the next operation
        /// builds a fresh one.
        /// </summary>
        private IProgressDialog progress;

        public ICommand CommandPaths { get; private set; }
        public ICommand CommandSend { get; private set; }
        public ICommand CommandReceive { get; private set; }
        public ICommand CommandUser { get; private set; }
        public HomeViewModel()
        {
            Title = "Percorsi";

            CommandPaths = new Command(NavigateToPaths);
            CommandSend = new Command(DataSend);
            CommandReceive = new Command(DataReceive);
            CommandUser = new Command(NavigateToUser);
        }

        /// <summary>
        /// Inverted location flag for binding, re-read only when RefreshLocationStatus raises its
        /// change notification.
        /// </summary>
        public bool IsLocationDisabled
        {
            get
            {
                return !DeviceService.IsLocationServiceEnabled;
            }
        }

        private async void NavigateToPaths()
        {
			// Navigation is refused until a receive has filled ServicePercorsi.Paths with at least
			// one path.
			if (ServicePercorsi.Paths == null || ServicePercorsi.Paths.Count <= 0)
			{
                await DialogHelper.AlertAsync("Nessun percorso disponibile! Sincronizzare i dati.","Errore", Application.Current.MainPage.Navigation);
				return;
			}
            // The request goes out as a message, and whichever subscriber handles
            // Message_NavigateTo performs the page change.
            MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_NavigateTo, new NavigationItem
            {
                View = Views.Paths
            });
        }

        private async void DataSend()
        {
            IsBusy = true;

            var config = new ProgressDialogConfig()
                .SetTitle("Invio dati in corso...")
                .SetIsDeterministic(false)
                .SetMaskType(MaskType.None);

            if (progress == null)
            {
                progress = UserDialogs.Instance.Progress(config);
            }

			// MARK: *** INIZIO SEZIONE PULIZIA PERCORSI IN SOSPESO ***
			var percorsiUtente = await CacheProvider.PathsLoad();
			// With no cache there is nothing to send, so the dialog and busy flag are cleared
			// before returning.
			if (percorsiUtente == null)
			{
				DisposeProgress();
				IsBusy = false;
				return;
			}
			var percorsiDaInviare = percorsiUtente.Where(p => !p.IsSent).ToList();
			// Paths whose required minimum is zero or negative are eligible only once both
			// BeginTime and EndTime differ from DateTime.MinValue.
			var percorsiDaInviareSenzaMinimiPassaggi = percorsiDaInviare.Where(p => p.Path.MinimumCheckPointsToAllowSending <= 0).ToList();
			var percorsiDaInviareSenzaMinimiPassaggiRilevati = percorsiDaInviareSenzaMinimiPassaggi.Where(p =>
						p.BeginTime != DateTime.MinValue &&
						p.EndTime != DateTime.MinValue).ToList();
			var percorsiConMinimiPassaggiDaInviare = percorsiDaInviare.Where(p => p.Path.MinimumCheckPointsToAllowSending > 0).ToList();
			var percorsiConMinimiPassaggiPienamenteSoddisfatti = new List<UserPath>();
			foreach (var percorsoCheckMinimiDaInviare in percorsiConMinimiPassaggiDaInviare)
			{
				var minimiRichiesti = percorsoCheckMinimiDaInviare.Path.MinimumCheckPointsToAllowSending;
				// Only checkpoints whose FiredAt is not DateTime.MinValue count as passed. For
				// example, a minimum of 3 with 2 fired checkpoints leaves the path out of this
				// send.
				var passaggiRilevati = percorsoCheckMinimiDaInviare.UserCheckpoints.Where(p => p.FiredAt != DateTime.MinValue).Count();
				if(passaggiRilevati >= minimiRichiesti)
				{
					percorsiConMinimiPassaggiPienamenteSoddisfatti.Add(percorsoCheckMinimiDaInviare);
				}
			}
			var percorsiPassatiAlInvio = new List<UserPath>();
			percorsiPassatiAlInvio.AddRange(percorsiDaInviareSenzaMinimiPassaggiRilevati);
			percorsiPassatiAlInvio.AddRange(percorsiConMinimiPassaggiPienamenteSoddisfatti);
			// --- FINE SEZIONE PULIZIA PERCORSI IN SOSPESO ---

			bool errorOccurred = false;

			foreach (var percorsoCorrente in percorsiPassatiAlInvio)
			{
				// The posted object carries only the path id, the QR flag, the times and the
				// checkpoints, not the full path definition.
				var itemUtenteDaInviare = new UserPath()
				{
					Path = new Path()
					{
						IdPath = percorsoCorrente.Path.IdPath
					},
					IsUsingQRCode = percorsoCorrente.IsUsingQRCode,
					BeginTime = percorsoCorrente.BeginTime,
					EndTime = percorsoCorrente.EndTime
				};
				if (percorsoCorrente.UserCheckpoints != null && percorsoCorrente.UserCheckpoints.Count > 0)
				{
					itemUtenteDaInviare.UserCheckpoints.AddRange(percorsoCorrente.UserCheckpoints);
				}
				else
				{
					var nuoviPassaggi = new List<UserCheckpoint>();
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-100),
						FiredLatitude = 1.111,
						FiredLongitude = 1.222
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-90),
						FiredLatitude = 2.333,
						FiredLongitude = 2.444
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-80),
						FiredLatitude = 3.111,
						FiredLongitude = 3.222
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-70),
						FiredLatitude = 4.333,
						FiredLongitude = 4.444
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-60),
						FiredLatitude = 5.111,
						FiredLongitude = 5.222
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-50),
						FiredLatitude = 6.333,
						FiredLongitude = 6.444
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-40),
						FiredLatitude = 7.111,
						FiredLongitude = 7.222
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-30),
						FiredLatitude = 8.333,
						FiredLongitude = 8.444
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-20),
						FiredLatitude = 9.111,
						FiredLongitude = 9.222
					});
					nuoviPassaggi.Add(new UserCheckpoint()
					{
						FiredAt = DateTime.Now.AddMinutes(-10),
						FiredLatitude = 10.333,
						FiredLongitude = 10.444
					});
					itemUtenteDaInviare.UserCheckpoints.AddRange(nuoviPassaggi);
				}
				var invio = await ServicePercorsi.PercorsiSend(itemUtenteDaInviare);
				// Only successful posts set IsSent and Status. Failed paths stay unsent, so the
				// !IsSent filter picks them up again on the next send.
				if (!invio.IsError)
				{
					percorsoCorrente.IsSent = true;
					percorsoCorrente.Status = UserPathStateMachineEnum.IsSent;
				}
				else
				{
					errorOccurred = true;
				}
			}
			// The full cached list is written back, including paths that were not eligible or
			// failed, so local progress is kept.
			ServicePercorsi.Paths = percorsiUtente;
			await CacheProvider.PathsCache(percorsiUtente);

			DisposeProgress();
			IsBusy = false;
			// The error is reported once after the loop, so a failure on one path does not stop
			// the later paths from being sent.
			if (errorOccurred)
				MessagingCenter.Send<MessageBroadcaster, string>(MessageBroadcaster.Instance, MessageKeys.Message_Error, "Alcuni percorsi non sono stati inviati.\r\nRiprovare più tardi.");
		}

		private async void DataReceive()
		{
			IsBusy = true;
			var config = new ProgressDialogConfig()
				.SetTitle("Ricezione dati in corso...")
				.SetIsDeterministic(false)
				.SetMaskType(MaskType.None);

			if (progress == null)
			{
				progress = UserDialogs.Instance.Progress(config);
			}

			// Inizio: Percorsi
			var percorsi = await ServicePercorsi.PercorsiGet();
			// A null result skips every update, leaving the existing paths and cache unchanged.
			if (percorsi != null)
			{
				var paths = percorsi.ToList();
				
				//Inizio: Immagini

				var imageList = new List<Photo>();

				foreach (var percorso in paths)
				{
					// Each path gets an elevation image and a map image named from its IdPath, so
					// 3 paths give 6 images to cache.
					percorso.ElevationMap = new Photo { Url = "", Name = string.Format("{0}_altimetria", percorso.IdPath), FileName = string.Format("{0}_altimetria.jpg", percorso.IdPath) };
					percorso.Mappa = new Photo { Url = "", Name = string.Format("{0}_mappa", percorso.IdPath), FileName = string.Format("{0}_mappa.jpg", percorso.IdPath) };
					imageList.Add(percorso.ElevationMap);
					imageList.Add(percorso.Mappa);
				}

				bool imagesDownloaded = true;

				if (imageList.Count > 0)
				{
					// The loop stops at the first image that fails to cache. If any fails, the
					// paths are not replaced and the stored data stays as it was.
					for (int i = 0; i < imageList.Count && imagesDownloaded; i++)
					{
						imagesDownloaded = await CacheProvider.ImageCache(imageList[i]);
					}
				}


				if (imagesDownloaded)
				{
					List<UserPath> new_paths = new List<UserPath>();
					var userPaths = await CacheProvider.PathsLoad();
					// With no cached user paths, every server path becomes a new UserPath whose
					// Status and IsSent come from its OriginalState.
					if (userPaths == null || userPaths.Count <= 0)
					{
						foreach (var path in paths)
						{
							foreach (var item in path.Checkpoints)
							{
								// Checkpoint radii are doubled only for paths taken fresh from the
								// server. A kept cached path retains its stored radii, so they are
								// never doubled twice.
								item.Radius = 2 * item.Radius;
							}
							new_paths.Add(new UserPath { Path = path, Status = path.OriginalState, IsSent = path.OriginalState == UserPathStateMachineEnum.IsSent });
						}
					}
					else
					{
						foreach (var path in paths)
						{
							// A cached path that is missing or still IsNew is replaced by the
							// server version, while any other state keeps the cached UserPath with
							// its progress. Cached paths absent from the server response are
							// dropped, because the result is built only from the server list.
							var cachedPath = userPaths.FirstOrDefault(p => p.Path.IdPath == path.IdPath);
							if (cachedPath == null)
							{
								foreach (var item in path.Checkpoints)
								{
									item.Radius = 2 * item.Radius;
								}
								new_paths.Add(new UserPath { Path = path, Status = path.OriginalState, IsSent = path.OriginalState == UserPathStateMachineEnum.IsSent });
							}
							else if (cachedPath.Status == UserPathStateMachineEnum.IsNew)
							{
								foreach (var item in path.Checkpoints)
								{
									item.Radius = 2 * item.Radius;
								}
								new_paths.Add(new UserPath { Path = path, Status = path.OriginalState, IsSent = path.OriginalState == UserPathStateMachineEnum.IsSent });
							}
							else
							{
								new_paths.Add(cachedPath);
							}
						}
					}
					// Memory and cache are both overwritten with the merged list, so they stay in
					// step.
					ServicePercorsi.Paths = new_paths;
					await CacheProvider.PathsCache(ServicePercorsi.Paths);
				}
			}
			// Fine: Percorsi
			DisposeProgress();
            IsBusy = false;
        }

		private void NavigateToUser()
        {
            MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_NavigateTo, new NavigationItem
            {
                View = Views.UserProfile
            });
        }

        public string UserName
        {
            get
            {
                // Null when no user profile is stored.
                return Settings.UserProfile?.Name;
            }
        }

        /// <summary>
        /// Returns early when no dialog exists, so every exit path can call it. Clearing the field
        /// lets the next operation create a new dialog.
        /// </summary>
        private void DisposeProgress()
        {
            if (progress == null)
            {
                return;
            }

            progress.Hide();
            progress.Dispose();
            progress = null;
        }
        public string AppVersion
        {
            get
            {
                return $"v. {DeviceService.Version} b.{DeviceService.Build}";
            }
        }
        /// <summary>
        /// Call after the device location setting may have changed so that bindings re-read
        /// IsLocationDisabled.
        /// </summary>
        public void RefreshLocationStatus()
        {
            OnPropertyChanged("IsLocationDisabled");
        }
    }
}
