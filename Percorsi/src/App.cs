/*
 * Starts the app by choosing a mock or cloud path service plus a file cache, then shows the login
 * page or the home page depending on whether a service token is stored. On start it loads saved
 * paths from the cache and merges the checkpoints held in Settings into the path in progress, and
 * only then subscribes to messages. On sleep it unsubscribes, and on resume it merges again before
 * subscribing. The merge happens both in the background update and in the fired-checkpoint
 * handler: it counts collected checkpoints to mark a path partially completed or completed, caches
 * all paths and broadcasts the change.
 */
using Percorsi.Helpers;
using Percorsi.Models;
using UserPathStateMachineEnum = Percorsi.Models.Common.UserPathStateMachineEnum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Percorsi
{
    public partial class App : Application
    {
        /// <summary>
        /// Read only in the constructor, so it must be set before App is created to have any
        /// effect.
        /// </summary>
        public static bool UseMockDataStore = false;
        HomePage homePage;
        private IServicePercorsi _servicePercorsi;
        private ICacheProvider _cacheProvider;

        public App()
        {
            InitializeComponent();
            // Registration must come before the DependencyService.Get calls below, which would
            // otherwise find no implementation.
            if (UseMockDataStore)
            {
                DependencyService.Register<MockServicePercorsi>();
            }
            else
            {
                DependencyService.Register<CloudServicePercorsi>();
            }
            DependencyService.Register<FileCacheProvider>();

            // A null token means no stored login, so the user starts at the login page.
            if (Settings.ServiceToken == null)
            {
                MainPage = new LoginPage();
            }
            else
            {
                MainPage = new NavigationPage(new HomePage());
            }
            _servicePercorsi = DependencyService.Get<IServicePercorsi>();
            _cacheProvider = DependencyService.Get<ICacheProvider>();
        }

        
        private async Task LoadPathsFromCache()
        {
            // se ci sono i cammini in cache - caricali
            try
            {
                // Loads from cache only when nothing is in memory yet, so already loaded paths are
                // never overwritten. Cache failures are swallowed and leave Paths null, which
                // makes the update below return early.
                if (_servicePercorsi != null && _servicePercorsi.Paths == null)
                    _servicePercorsi.Paths = await _cacheProvider.PathsLoad();
            }
            catch (Exception)
            {
            }
            #region Aggiorna CheckpointFired
            await UpdateFiredCheckpointInBackground();
            #endregion

        }
        private async Task UpdateFiredCheckpointInBackground()
        {
            // Nothing to merge into without paths; Settings.UserCheckpoints is left untouched in
            // this case.
            if (_servicePercorsi == null || _servicePercorsi.Paths == null || _servicePercorsi.Paths.Count == 0)
                return;

            // The path in progress is the first in list order whose BeginTime is set and whose
            // EndTime is still DateTime.MinValue.
            if (Settings.UserCheckpoints.Count > 0)
            {
                // Potrei fare il ciclo del cammino
                var doing = _servicePercorsi.Paths.Where(p => p.BeginTime != DateTime.MinValue && p.EndTime == DateTime.MinValue)
                                                  .FirstOrDefault();

                // non è stato preso dallo schermo
                if (doing != null && Settings.UserCheckpoints.Count > 0)
                {
                    // Checkpoints are matched only by Name, so one already recorded on the path is
                    // not added twice. Completion means the path's checkpoint count equals the
                    // collected count; for example, with 5 path checkpoints and 4 collected, one
                    // new name makes 5 and completes the run.
                    for (int i =0; i<Settings.UserCheckpoints.Count;i++)
                    {
                        // verifica se esiste già
                        var esiste = doing.UserCheckpoints.Where(c => c.Name == Settings.UserCheckpoints[i].Name).FirstOrDefault();
                        if (esiste == null)
                            doing.UserCheckpoints.Add(Settings.UserCheckpoints[i]);
                        // il cammino è terminato
                        if (doing.Path.Checkpoints.Count == doing.UserCheckpoints.Count)
                        {
                            // The end time is the latest firing time; checkpoints fired at 10:05,
                            // 10:40 and 11:12 give 11:12.
                            doing.EndTime = doing.UserCheckpoints.Select(c => c.FiredAt).Max();
                            doing.Status = UserPathStateMachineEnum.IsCompleted;
                            await _cacheProvider.PathsCache(_servicePercorsi.Paths);
                            // Completion stops location monitoring for all of this path's
                            // checkpoints.
                            MessagingCenter.Send<MessageBroadcaster, List<Checkpoint>>(MessageBroadcaster.Instance, MessageKeys.Message_StopMonitoringPoints, doing.Path.Checkpoints);
                        }

                    }
                    // raggiunto il numero minimo di checkpoints la corsa si può inviare, come nel gestore dal vivo
                    if (doing.EndTime == DateTime.MinValue && doing.Path.MinimumCheckPointsToAllowSending <= doing.UserCheckpoints.Count)
                        doing.Status = UserPathStateMachineEnum.IsPartiallyCompleted;

                    await _cacheProvider.PathsCache(_servicePercorsi.Paths);
                    // Sent whether or not the status changed, so listeners can refresh the path.
                    MessagingCenter.Send<MessageBroadcaster, UserPath>(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, doing);
                }
                // Runs even when no path is in progress, so pending checkpoints are discarded in
                // that case. Reassigning the list to itself goes through the property setter after
                // the in-place Clear.
                Settings.UserCheckpoints.Clear();
                Settings.UserCheckpoints = Settings.UserCheckpoints;
            }
        }

        /// <summary>
        /// Subscriptions wait for the cache load and merge, so the handlers never see Paths before
        /// it has been loaded.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // ContinueWith runs whether or not the load task failed, so events are subscribed in
            // either case.
            LoadPathsFromCache().ContinueWith((arg) =>
            {
                SubscribeEvents();
            });
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            base.OnSleep();
            // While asleep App handles no messages; checkpoints left in Settings are merged on
            // resume instead.
            UnsubscribeEvents();
        }

        protected override void OnResume()
        {
            // The merge runs before subscribing, and AppResume is broadcast only after both have
            // happened.
            base.OnResume();

            // Handle when your app resumes
            UpdateFiredCheckpointInBackground().ContinueWith((arg)=>
            {
                SubscribeEvents();
                MessagingCenter.Send(MessageBroadcaster.Instance, MessageKeys.Message_AppResume);
            });
        }

        private void SubscribeEvents()
        {
            // Error alerts are shown on the main thread because the message may arrive from
            // another thread.
            MessagingCenter.Subscribe<MessageBroadcaster, string>(this, MessageKeys.Message_Error, (s, m) => {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DialogHelper.AlertAsync(m, "Errore", MainPage.Navigation);
                });
            });

            // Login and logout swap the whole root page; only the home page is wrapped in a
            // NavigationPage, which the pushes below need.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, MessageKeys.Message_LoggedIn, (s) => {
                MainPage = new NavigationPage(new HomePage());
            });
            MessagingCenter.Subscribe<MessageBroadcaster>(this, MessageKeys.Message_LoggedOut, (s) => {
                MainPage = new LoginPage();
            });

            MessagingCenter.Subscribe<MessageBroadcaster, NavigationItem>(this, MessageKeys.Message_NavigateTo, async (s, item) => {
                // Each case pushes onto the current MainPage's navigation stack; view values with
                // no case are ignored.
                switch(item.View)
                {
                    case Views.UserProfile:
                        await Application.Current.MainPage.Navigation.PushAsync(new UserProfilePage());
                        break;

                    case Views.Paths:
                        await Application.Current.MainPage.Navigation.PushAsync(new PathsPage());
                        break;

                    case Views.PathDetails:
                        // Parameter is expected to be a UserPath with its Path set; every tab is
                        // built from it.
                        var path = item.Parameter as UserPath;
                        var pathDetailsPage = new PathDetailsPage(path);
                        pathDetailsPage.Children.Add(new CorsaPage(path) { Title = "Corsa", Icon = "ico_indicazioni" });
                        pathDetailsPage.Children.Add(new FotoViewPage(path.Path.Mappa) { Title = "Mappa", Icon = "ico_mappa" });
                        pathDetailsPage.Children.Add(new FotoViewPage(path.Path.ElevationMap) { Title = "Altimetria", Icon = "ico_altimetria" });
                        // Paths that use QR codes get the QR tab instead of the checkpoints tab. Their
                        // checkpoints are collected by scanning, not by location.
                        if (!path.IsUsingQRCode) {
                            pathDetailsPage.Children.Add(new CheckPointsPage(path) { Title = "Checkpts.", Icon = "ico_checkpoint" });
                        }
                        else {
                            pathDetailsPage.Children.Add(new QRCodePage(path) { Title = "QR", Icon = "ico_qrcode" });
                        }
                        await Application.Current.MainPage.Navigation.PushAsync(pathDetailsPage);
                        break;

                    case Views.FotoView:
                        // Parameter is expected to be a Photo.
                        var foto = item.Parameter as Models.Photo;
                        await Application.Current.MainPage.Navigation.PushAsync(new FotoViewPage(foto));
                        break;
                }
            });

            // Does the same merge as the background update, on the main thread, but the completion
            // and partial checks run once after all checkpoints are added.
            MessagingCenter.Subscribe<MessageBroadcaster, UserCheckpoint>(this, MessageKeys.Message_FiredCheckpoint, (s, uc) => {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The services are fetched again here rather than taken from the fields.
                    var ServicePercorsi = DependencyService.Get<IServicePercorsi>();
                    var CacheProvider = DependencyService.Get<ICacheProvider>();

                    if (ServicePercorsi == null || CacheProvider == null)
                        return;

                    if (ServicePercorsi.Paths == null)
                        return;

                    // With no pending checkpoints there is nothing to merge, and no state change
                    // is broadcast.
                    if (Settings.UserCheckpoints.Count == 0)
                        return;

                    // Potrei fare il ciclo del cammino
                    var percorsoCorrente = ServicePercorsi.Paths.Where(p => p.BeginTime != DateTime.MinValue && p.EndTime == DateTime.MinValue)
                                                      .FirstOrDefault();
                    // With no path in progress it returns before clearing, so pending checkpoints
                    // stay in Settings.
                    if (percorsoCorrente == null)
                        return;

                    // verifica se esiste già
                    for (int i = 0; i < Settings.UserCheckpoints.Count; i++)
                    {

                        var esiste = percorsoCorrente.UserCheckpoints.Where(c => c.Name == Settings.UserCheckpoints[i].Name).FirstOrDefault();
                        if (esiste == null)
                            percorsoCorrente.UserCheckpoints.Add(Settings.UserCheckpoints[i]);
                    }
                    // controllo se ho raccolto tutti i tipi di checkpoints - in questo caso termino la corsa
                    if (percorsoCorrente.Path.Checkpoints.Count == percorsoCorrente.UserCheckpoints.Count)
                    {

                        percorsoCorrente.EndTime = percorsoCorrente.UserCheckpoints.Select(c => c.FiredAt).Max();
                        percorsoCorrente.Status = UserPathStateMachineEnum.IsCompleted;
                        await CacheProvider.PathsCache(ServicePercorsi.Paths);
                        MessagingCenter.Send<MessageBroadcaster, List<Checkpoint>>(MessageBroadcaster.Instance, MessageKeys.Message_StopMonitoringPoints, percorsoCorrente.Path.Checkpoints);
                    }
                    // controllo se ho raggiunto il numero minimo di checkpoints per poter inviare la corsa - in questo caso cambio lo stato con QuestionarioParzialeCompletato
                    else if (percorsoCorrente.Path.MinimumCheckPointsToAllowSending <= percorsoCorrente.UserCheckpoints.Count)
                    {
                        percorsoCorrente.Status = UserPathStateMachineEnum.IsPartiallyCompleted;
                    }

                    // Salvo lo stato in locale
                    await CacheProvider.PathsCache(ServicePercorsi.Paths);
                    Settings.UserCheckpoints.Clear();
                    Settings.UserCheckpoints = Settings.UserCheckpoints;
                    MessagingCenter.Send<MessageBroadcaster, UserPath>(MessageBroadcaster.Instance, MessageKeys.Message_PathChangedState, percorsoCorrente);

                });
            });
        }

        private void UnsubscribeEvents()
        {
            // Each call uses the same generic arguments as its Subscribe, because MessagingCenter
            // keys subscriptions by message name and type arguments. All five subscriptions are
            // removed, so OnResume can subscribe again without duplicates.
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, MessageKeys.Message_LoggedIn);
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, MessageKeys.Message_LoggedOut);
            MessagingCenter.Unsubscribe<MessageBroadcaster, string>(this, MessageKeys.Message_Error);
            MessagingCenter.Unsubscribe<MessageBroadcaster, NavigationItem>(this, MessageKeys.Message_NavigateTo);
            MessagingCenter.Unsubscribe<MessageBroadcaster, UserCheckpoint>(this, MessageKeys.Message_FiredCheckpoint);
        }
    }
}
