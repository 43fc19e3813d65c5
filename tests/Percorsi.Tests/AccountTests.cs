/*
 * Drives the app as a user would through AppSession, sending device commands and checking the
 * returned screen text, the saved settings file and the cache folders under the session's
 * Documents folder. Each test starts its own app process in a fresh home folder. Tests that reopen
 * the app pass the first session's Home to a second AppSession, so the saved token, profile and
 * cached routes carry over. The last test skips the app: it calls CloudServicePercorsi directly
 * against a club server process it starts itself, shares the static Settings with it, and must
 * clear Settings.ServiceToken afterwards.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Percorsi.Helpers;
using Xunit;

namespace Percorsi.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// The home page shows this banner while GPS is off; the resume test checks that it appears
        /// and disappears with the GPS state.
        /// </summary>
        const string LocationBanner = "SERVIZIO DI LOCALIZZAZIONE NON ABILITATO.";

        [Fact]
        public void Start_WithoutTokenShowsNotice_WithSavedTokenOpensHomeWithCachedRoutesAndReceives()
        {
            // Carries the first session's home folder into the second, so the second starts with
            // whatever the first one saved.
            string home;
            using (var app = new AppSession())
            {
                // A fresh home has no saved token, so the app opens on the notice with Esci and
                // Continua buttons rather than on the login form with Entra.
                Assert.Contains("ATTENZIONE - IMPORTANTE !", app.Screen);
                Assert.Contains("[Esci]", app.Screen);
                Assert.Contains("[Continua]", app.Screen);
                Assert.DoesNotContain("[Entra]", app.Screen);
                app.SignIn();
                // Receiving here writes the routes cache file whose timestamp the second session
                // compares against.
                app.Do("tap ico_2_ricevi.svg");
                home = app.Home;
            }
            // Reusing the home means the app starts already signed in and goes straight to the
            // home page.
            using (var app = new AppSession(home))
            {
                Assert.Contains("Benvenuto", app.Screen);
                Assert.Contains("Mario Rossi", app.Screen);
                Assert.Contains("- (stato_percorso_bici_nuovo.svg) Valle Strona", app.Do("tap ic_directions_bike.svg"));
                // Takes the cache's write time before receiving again; a later write time proves
                // the server accepted the token read back from settings after the restart.
                var cached = File.GetLastWriteTimeUtc(Path.Combine(app.Personal, "MainData", "percorsi"));
                app.Do("back");
                app.Do("tap ico_2_ricevi.svg");
                Assert.True(File.GetLastWriteTimeUtc(Path.Combine(app.Personal, "MainData", "percorsi")) > cached, "the club server forgot the saved token");
            }
        }

        [Fact]
        public void LocationNotice_ContinuaShowsLoginForm_EsciEndsTheApp()
        {
            using (var app = new AppSession())
            {
                // Continua replaces the notice with the login form: two input fields and Entra,
                // with no Esci.
                var form = app.Do("tap Continua");
                Assert.Contains("<Inserire il nome utente: >", form);
                Assert.Contains("<Inserire la password: >", form);
                Assert.Contains("[Entra]", form);
                Assert.DoesNotContain("[Esci]", form);
            }
            using (var app = new AppSession())
            {
                // Esci must close the app without a crash message; Ended then waits up to 15
                // seconds for the process to exit.
                Assert.DoesNotContain("the app stopped", app.Do("tap Esci"));
                Assert.True(app.Ended);
            }
        }

        [Fact]
        public void SignIn_SavesTokenAndProfile_EmptyOrWrongCredentialsLeaveLoginAndSaveNothing()
        {
            using var app = new AppSession();
            app.Do("tap Continua");
            // Tapping Entra with both fields empty keeps the login form up.
            Assert.Contains("[Entra]", app.Do("tap Entra"));
            app.Do("type Inserire il nome utente mario");
            app.Do("type Inserire la password sbagliata");
            Assert.Contains("[Entra]", app.Do("tap Entra"));
            // After a refused sign-in neither the token key nor the profile key is written to
            // settings.
            Assert.DoesNotContain("servicetoken_key", app.SettingsText);
            Assert.DoesNotContain("user_key", app.SettingsText);

            // A second type command on the password field is expected to leave it holding the
            // valid password, since sign-in then succeeds with the user typed earlier.
            app.Do("type Inserire la password salita2026");
            var home = app.Do("tap Entra");

            Assert.Contains("Benvenuto", home);
            Assert.Contains("Mario Rossi", home);
            // A successful sign-in writes both the token and the profile, including the member's
            // name, to settings.json.
            Assert.Contains("servicetoken_key", app.SettingsText);
            Assert.Contains("Mario Rossi", app.SettingsText);
        }

        [Fact]
        public void Home_LocationBannerFollowsGpsAcrossResume_VersionFromManifest()
        {
            using var app = new AppSession();
            var home = app.SignIn();
            // Signed in with GPS on, home shows the version line and no banner.
            Assert.Contains("v. 1.0 b.1", home);
            Assert.DoesNotContain(LocationBanner, home);

            // The test switches GPS, then sleeps and resumes the app, and expects the home page
            // returned by resume to reflect the new GPS state.
            app.Do("gps off");
            app.Do("sleep");
            Assert.Contains(LocationBanner, app.Do("resume"));

            app.Do("gps on");
            app.Do("sleep");
            Assert.DoesNotContain(LocationBanner, app.Do("resume"));
        }

        [Fact]
        public void Profile_ShowsMember_EsciConfirmedClearsTokenProfileAndCache()
        {
            using var app = new AppSession();
            app.SignIn();
            app.Do("tap ico_2_ricevi.svg");
            var profile = app.Do("tap ic_person.svg");
            Assert.Contains("== Profilo utente ==", profile);
            // Each profile field is checked as a plain substring of the profile screen.
            foreach (var field in new[] { "Mario Rossi", "2015", "35", "2026", "+39 0323 111111" })
                Assert.Contains(field, profile);

            // Esci asks for confirmation first; No returns to the profile unchanged.
            Assert.Contains("Sei sicuro che vuoi uscire?", app.Do("tap Esci"));
            Assert.Contains("Mario Rossi", app.Do("tap No"));
            app.Do("tap Esci");
            var login = app.Do("tap Si");

            Assert.Contains("ATTENZIONE - IMPORTANTE !", login);
            Assert.DoesNotContain("servicetoken_key", app.SettingsText);
            Assert.DoesNotContain("user_key", app.SettingsText);
            // A confirmed sign-out must also remove the routes cache folder and the image cache,
            // not only the settings keys.
            Assert.False(Directory.Exists(Path.Combine(app.Personal, "MainData")));
            Assert.False(Directory.Exists(Path.Combine(app.Personal, "ImageCache")));
        }

        [Fact]
        public void MockDataStore_AnySignInWorksAndGivesEightRoutes()
        {
            // The --mock argument is passed through stubs/start.sh to the app, which then accepts
            // any credentials and lists eight routes.
            using var app = new AppSession(appArgs: "--mock");
            Assert.Contains("Mario Rossi", app.SignIn("chiunque", "qualsiasi"));
            app.Do("tap ico_2_ricevi.svg");
            var list = app.Do("tap ic_directions_bike.svg");
            // Counts route rows: every list line that starts with "- " is one route.
            Assert.Equal(8, list.Split('\n').Count(l => l.StartsWith("- ")));
            Assert.Contains("(stato_percorso_mtb_archiviato.svg) MTB > Percorso 7 > IsSent > 3CP", list);
        }

        [Fact]
        public async Task TokenRefresh_GivesAFreshTokenAndSavesIt_AnUnknownTokenIsRefused()
        {
            // This test runs in this process, so it points this process's HOME at a fresh folder
            // with a Documents subfolder, the layout AppSession uses for the app's personal files.
            var home = Directory.CreateTempSubdirectory("percorsi-").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            System.Environment.SetEnvironmentVariable("HOME", home);
            // Starts the built club server alone on a fixed port, with its state file in the
            // temporary home; its output is redirected so it does not mix with the test output.
            using var server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dotnet", "stubs/ClubServer/bin/Debug/net10.0/ClubServer.dll --urls http://127.0.0.1:5080") { WorkingDirectory = AppSession.Root, RedirectStandardOutput = true, Environment = { ["StateFile"] = Path.Combine(home, "club-state.json") } });
            try
            {
                var service = new CloudServicePercorsi();
                ServiceToken first = null;
                // Retries the login every 100 ms, up to 100 times (about 10 seconds), while the
                // server is still starting and refusing connections.
                for (int i = 0; i < 100 && first == null; i++)
                {
                    try { first = await service.UserLogin("lucia", "mottarone"); }
                    catch (System.Net.Http.HttpRequestException) { await Task.Delay(100); }
                }
                // TokenRefresh takes no token argument, so seeding Settings with the login token
                // is what gives it a token to renew.
                Settings.ServiceToken = first;

                var fresh = await service.TokenRefresh();

                Assert.NotEqual(first.Token, fresh.Token);
                Assert.Equal(fresh.Token, Settings.ServiceToken.Token);
                Assert.Equal("Lucia Bianchi", (await service.UserGetProfile()).Name);
                // After a refresh the first token is no longer accepted, so putting it back makes
                // the next refresh return null and leave Settings unchanged.
                Settings.ServiceToken = first;
                Assert.Null(await service.TokenRefresh());
                Assert.Equal(first.Token, Settings.ServiceToken.Token);
            }
            finally
            {
                // Clears the static token so that later tests in this process do not inherit it;
                // Kill(true) ends the server's child processes as well.
                Settings.ServiceToken = null;
                server.Kill(true);
                server.WaitForExit();
            }
        }
    }
}
