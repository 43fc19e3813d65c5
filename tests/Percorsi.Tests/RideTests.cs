/*
 * Tests a ride from start to send by driving the app through AppSession: sign in, receive routes,
 * open one and start it, then feed GPS positions and lifecycle commands and check both the screens
 * and the routes cache. The cache stores progress states as numbers, so they are compared with
 * UserPathStateMachineEnum values cast to int. RideStarted builds the common starting point, a
 * signed-in session with a route started in checkpoint mode. Sessions that reopen the app reuse
 * the first session's home folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Percorsi.Models.Common;
using Xunit;

namespace Percorsi.Tests
{
    public class RideTests
    {
        // Giro del Lago d'Orta: start, two checkpoints, finish; at least three to send.
        const string Start = "gps 45.8755 8.4091", Pettenasco = "gps 45.8167 8.4083", Orta = "gps 45.7967 8.4053", Finish = "gps 45.8790 8.4020";

        /// <summary>
        /// Returns a session that is not disposed; each caller wraps it in using.
        /// </summary>
        static AppSession RideStarted(string route = "Giro del Lago d'Orta")
        {
            var app = new AppSession();
            app.SignIn();
            app.OpenRoute(route);
            app.StartRide();
            return app;
        }

        [Fact]
        public void Start_ChecksLocationAndConfirms_StartsMonitoring_RefusedWhileAnotherIsUnderWay_CancelStops()
        {
            using var app = new AppSession();
            app.SignIn();
            app.OpenRoute("Giro del Lago d'Orta");
            app.Do("tap Checkpts.");
            app.Do("gps off");
            // With GPS off, starting is refused, and Ok opens the device location settings instead
            // of asking for confirmation.
            Assert.Contains("Servizio di localizzazione non abilitato!", app.Do("tap Inizia percorso"));
            Assert.Contains("(opened) android.settings.LOCATION_SOURCE_SETTINGS", app.Do("tap Ok"));
            app.Do("gps on");
            Assert.Contains("Vuoi iniziare il percorso usando checkpoint?", app.Do("tap Inizia percorso"));
            // Declining the confirmation leaves the location service stopped.
            Assert.DoesNotContain("(service running)", app.Do("tap No"));

            app.Do("tap Inizia percorso");
            var started = app.Do("tap Si");

            Assert.Contains("== Giro del Lago d'Orta (avviato) ==", started);
            Assert.Contains("(service running) PercorsiLocationService", started);
            Assert.Contains("(notification) Giro del Lago d'Orta: Inizio percorso...", started);
            // Starting writes the in-progress state to route 1 in the cache and records the route
            // name in settings.
            Assert.Equal((int)UserPathStateMachineEnum.IsInProgress, (int)app.CachedRoute(1)["Status"]);
            Assert.Contains("Giro del Lago d'Orta", app.SettingsText);

            app.Do("back");
            app.Do("tap Salita al Mottarone");
            // While one route is under way, another route's start button is disabled and tapping
            // it opens no popup.
            Assert.Contains("[Inizia percorso] (disabled)", app.Do("tap Checkpts."));
            Assert.DoesNotContain("-- popup --", app.Do("tap Inizia percorso"));

            app.Do("back");
            app.Do("tap Giro del Lago d'Orta");
            app.Do("tap Checkpts.");
            app.Do("tap Annulla percorso");
            var cancelled = app.Do("tap Si");
            Assert.Contains("== Giro del Lago d'Orta (da fare) ==", cancelled);
            Assert.DoesNotContain("(service running)", cancelled);
            // Cancelling stops the service and removes the monitored-route key from settings.
            Assert.DoesNotContain("monitoredpath_key", app.SettingsText);
        }

        [Fact]
        public void Monitoring_RecordsCheckpointsFromTheStart_EachOnce_FinishOnlyAfterTwo_StopsWhenAllAreDone()
        {
            using var app = RideStarted();

            // Before the start checkpoint is reached, a later checkpoint is not recorded and only
            // the start notification shows.
            var early = app.Do(Pettenasco);
            Assert.Contains("Inizio percorso...", early);
            Assert.Contains("(cp_da_fare.svg) Pettenasco", early);
            var start = app.Do(Start);
            Assert.Contains("(notification) Giro del Lago d'Orta: Omegna Municipio è stato raggiunto", start);
            Assert.Contains("(cp_fatto.svg) Omegna Municipio", start);
            // At this point only the start checkpoint is done, so reaching the finish leaves it to
            // do; after Pettenasco makes two, the same finish position is recorded.
            Assert.Contains("(cp_da_fare.svg) Omegna Lungolago", app.Do(Finish));
            Assert.Contains("Pettenasco è stato raggiunto", app.Do(Pettenasco));
            Assert.Contains("Omegna Lungolago è stato raggiunto", app.Do(Finish));
            // A second visit to Pettenasco raises no new notification; the screen still shows the
            // last one.
            Assert.Contains("Omegna Lungolago è stato raggiunto", app.Do(Pettenasco));

            // Orta completes the fourth checkpoint, so monitoring stops and the monitored-route
            // key is cleared.
            var done = app.Do(Orta);

            Assert.Equal(4, done.Split('\n').Count(l => l.StartsWith("- (cp_fatto.svg)")));
            Assert.DoesNotContain("(service running)", done);
            Assert.DoesNotContain("monitoredpath_key", app.SettingsText);
        }

        [Fact]
        public void Progress_PartialAtMinimum_CompletedWhenAllAreDone_MergedAtResumeAndAtStart()
        {
            string home;
            using (var app = RideStarted())
            {
                app.Do(Start);
                app.Do(Pettenasco);
                // After two checkpoints the route stays in progress; the third reaches the minimum
                // and turns it partially completed.
                Assert.Equal((int)UserPathStateMachineEnum.IsInProgress, (int)app.CachedRoute(1)["Status"]);
                app.Do(Orta);
                Assert.Equal((int)UserPathStateMachineEnum.IsPartiallyCompleted, (int)app.CachedRoute(1)["Status"]);

                // The finish reached while asleep is not yet in the cache, which still lists three
                // checkpoints; resume merges it, completes the route and stops the service.
                app.Do("sleep");
                app.Do(Finish);
                Assert.Equal(3, app.CachedRoute(1)["UserCheckpoints"].Count());
                var resumed = app.Do("resume");

                Assert.Equal(4, resumed.Split('\n').Count(l => l.StartsWith("- (cp_fatto.svg)")));
                Assert.Contains("== Giro del Lago d'Orta (fatto, da inviare) ==", resumed);
                Assert.DoesNotContain("(service running)", resumed);
                var route = app.CachedRoute(1);
                Assert.Equal((int)UserPathStateMachineEnum.IsCompleted, (int)route["Status"]);
                // EndTime is set to the latest checkpoint time, not to the time of the resume.
                Assert.Equal(route["UserCheckpoints"].Max(c => (DateTime)c["FiredAt"]), (DateTime)route["EndTime"]);

                app.Do("back");
                app.Do("tap Salita al Mottarone");
                app.StartRide();
                app.Do("sleep");
                app.Do("gps 45.8840 8.5330");
                app.Do("gps 45.8640 8.5100");
                app.Do("resume");
                Assert.Equal((int)UserPathStateMachineEnum.IsPartiallyCompleted, (int)app.CachedRoute(2)["Status"]);
                app.Do("sleep");
                // This last position arrives while asleep, and the session then quits without
                // resuming; the next session over the same home must still show the checkpoint as
                // done.
                app.Do("gps 45.8810 8.4530");
                home = app.Home;
            }
            using (var app = new AppSession(home))
            {
                // receive: false opens the route from the cache without receiving routes again.
                app.OpenRoute("Salita al Mottarone", receive: false);
                Assert.Contains("(cp_fatto.svg) Vetta Mottarone", app.Do("tap Checkpts."));
            }
        }

        [Fact]
        public void Send_RenewsExpiredToken_SendsQualifyingRoutes_KeepsRefusedOnesUnsent_ServerKeepsRidesAcrossRestarts()
        {
            string home;
            // A 2-second token lifetime makes the token expire during each 2.5-second sleep.
            using (var app = new AppSession(tokenLifetimeSeconds: 2))
            {
                app.SignIn();
                var token = Token(app);
                Thread.Sleep(2500);
                app.OpenRoute("Valle Strona");
                // Receiving after the expiry must have written a renewed token to settings.
                Assert.NotEqual(token, Token(app));
                // Valle Strona is ridden in QR mode and is started and ended at once, with no code
                // scanned.
                app.Do("tap QR CODE");
                app.Do("tap Inizia percorso");
                app.Do("tap Si");
                app.Do("tap Fine percorso");
                app.Do("tap Si");
                app.Do("back");
                app.Do("back");

                var routes = app.CachedRoutes;
                // Adds a finished, unsent route 99 straight into the cache; the send leaves it
                // unsent and reports that some routes were not sent.
                routes.Add(JObject.FromObject(new
                {
                    Path = new { IdPath = 99, Name = "Percorso ritirato", Checkpoints = new object[0], MinimumCheckPointsToAllowSending = 0 },
                    BeginTime = DateTime.Now.AddHours(-2),
                    EndTime = DateTime.Now.AddHours(-1),
                    Status = 2,
                    IsSent = false
                }));
                File.WriteAllText(Path.Combine(app.Personal, "MainData", "percorsi"), routes.ToString());
                // Sleeps past the lifetime again, so the send must renew the token too.
                Thread.Sleep(2500);
                Assert.Contains("Alcuni percorsi non sono stati inviati.", app.Do("tap ico_2_invia.svg"));
                app.Do("tap Ok");

                // The server's stderr shows which rides it recorded; route 1 was not ridden here
                // and must not be sent.
                Assert.Contains("ride recorded: mario, route 3,", app.ServerLog);
                Assert.DoesNotContain("route 1,", app.ServerLog);
                Assert.True((bool)app.CachedRoute(3)["IsSent"]);
                Assert.Equal((int)UserPathStateMachineEnum.IsSent, (int)app.CachedRoute(3)["Status"]);
                Assert.False((bool)app.CachedRoute(99)["IsSent"]);
                Assert.False((bool)app.CachedRoute(1)["IsSent"]);
                Assert.Contains("(stato_percorso_bici_archiviato.svg) Valle Strona", app.Do("tap ic_directions_bike.svg"));
                home = app.Home;
            }

            // Signing out clears the local cache, so the sent icon after signing in again has to
            // come from the server, whose state file persists in the same home across the restart.
            using (var app = new AppSession(home))
            {
                app.Do("tap ic_person.svg");
                app.Do("tap Esci");
                app.Do("tap Si");
                app.SignIn();
                app.Do("tap ico_2_ricevi.svg");
                Assert.Contains("(stato_percorso_bici_archiviato.svg) Valle Strona", app.Do("tap ic_directions_bike.svg"));
            }
        }

        /// <summary>
        /// The servicetoken_key setting holds the token object as a JSON string inside
        /// settings.json, hence the two parses.
        /// </summary>
        static string Token(AppSession app) => (string)JObject.Parse((string)JObject.Parse(app.SettingsText)["servicetoken_key"])["Token"];
    }
}
