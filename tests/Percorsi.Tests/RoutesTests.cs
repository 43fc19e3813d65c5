/*
 * Checks receiving, the routes list, route details and ride modes through AppSession sessions, and
 * tests some view models and helpers directly. Most tests sign in, receive routes and compare
 * screen text and cached JSON. The photos test instead runs the app inside the test process on a
 * DeviceConsole: commands go in through its LineReader and screens come back from its writer,
 * split on the ">" prompt line. This lets the test push a page itself through the app's own
 * services and navigation.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Percorsi.Models.Common;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Percorsi.Tests
{
    public class RoutesTests
    {
        /// <summary>
        /// Size of the image file the FTP store serves; the image views report byte counts, so the
        /// tests compare against this size.
        /// </summary>
        static long PlaceholderBytes => new FileInfo(Path.Combine(AppSession.Root, "stubs/ftp/www.trailsapp.example/app/1_mappa.jpg")).Length;

        [Fact]
        public void Receive_CachesRoutesAndImages_DoublesNewRadii_KeepsProgressOfStartedRoute()
        {
            using var app = new AppSession();
            app.SignIn();
            app.Do("tap ico_2_ricevi.svg");

            // Each received route caches a map image and an elevation image named by IdPath; the
            // names are sorted because directory order is not fixed.
            var images = Directory.GetFiles(Path.Combine(app.Personal, "ImageCache")).Select(Path.GetFileName).OrderBy(n => n);
            Assert.Equal(new[] { "1_altimetria.jpg", "1_mappa.jpg", "2_altimetria.jpg", "2_mappa.jpg", "3_altimetria.jpg", "3_mappa.jpg" }, images);
            Assert.Equal(3, app.CachedRoutes.Count);
            Assert.Equal(100, (double)app.CachedRoute(1)["Path"]["Checkpoints"][0]["Radius"]);

            app.OpenRoute("Giro del Lago d'Orta", receive: false);
            app.StartRide();
            app.Do("back");
            app.Do("back");
            // Route 1 was started before this second receive, so it keeps its in-progress icon and
            // its cached radius of 100, while route 2 shows a radius of 80.
            app.Do("tap ico_2_ricevi.svg");

            Assert.Contains("(stato_percorso_bici_incorso.svg) Giro del Lago d'Orta", app.Do("tap ic_directions_bike.svg"));
            Assert.Equal(100, (double)app.CachedRoute(1)["Path"]["Checkpoints"][0]["Radius"]);
            Assert.Equal(80, (double)app.CachedRoute(2)["Path"]["Checkpoints"][0]["Radius"]);
        }

        [Fact]
        public void RoutesList_AlertsWithoutRoutes_ListsEachRouteWithItsIcon_RowOpensDetails()
        {
            using var app = new AppSession();
            app.SignIn();
            var alert = app.Do("tap ic_directions_bike.svg");
            // Without received routes the list shows an alert, and after Ok the list is not
            // opened.
            Assert.Contains("Nessun percorso disponibile! Sincronizzare i dati.", alert);
            Assert.DoesNotContain("Elenco percorsi", app.Do("tap Ok"));

            app.Do("tap ico_2_ricevi.svg");
            var list = app.Do("tap ic_directions_bike.svg");
            Assert.Contains("- (stato_percorso_bici_nuovo.svg) Giro del Lago d'Orta", list);
            Assert.Contains("- (stato_percorso_mtb_nuovo.svg) Salita al Mottarone", list);
            Assert.Contains("- (stato_percorso_bici_nuovo.svg) Valle Strona", list);

            Assert.Contains("== Salita al Mottarone (da fare) ==", app.Do("tap Salita al Mottarone"));
        }

        [Fact]
        public void Details_ShowFiguresCachedImagesThatZoomAndCheckpoints()
        {
            using var app = new AppSession();
            app.SignIn();
            var corsa = app.OpenRoute("Giro del Lago d'Orta");
            // The selected tab is shown in angle brackets.
            Assert.Contains("tabs: <Corsa> | Mappa | Altimetria | Checkpts.", corsa);
            foreach (var figure in new[] { "34.5 km", "3.5 %", "9 %", "420 m", "Omegna", "50 x 17", "2026" })
                Assert.Contains(figure, corsa);

            Assert.Contains($"(image 1: {PlaceholderBytes} bytes, zoom 1)", app.Do("tap Mappa"));
            // A double tap switches the zoom between 1 and 2; pinch 1.5 from zoom 1 gives 1.5, and
            // switching tab shows the other image at zoom 1.
            Assert.Contains("zoom 2)", app.Do("doubletap"));
            Assert.Contains("zoom 1)", app.Do("doubletap"));
            Assert.Contains("zoom 1.5)", app.Do("pinch 1.5"));
            Assert.Contains($"(image 1: {PlaceholderBytes} bytes, zoom 1)", app.Do("tap Altimetria"));

            var checkpoints = app.Do("tap Checkpts.");
            Assert.Contains("- (cp_da_fare.svg) Omegna Municipio", checkpoints);
            Assert.Contains("- (cp_da_fare.svg) Omegna Lungolago", checkpoints);
        }

        [Fact]
        public void Mode_QrCodeAndCheckpointsSwapTheLastTabAndAreSaved_RefusedWhileUnderWay()
        {
            using var app = new AppSession();
            app.SignIn();
            app.OpenRoute("Valle Strona");

            // Choosing a mode replaces the last tab and saves IsUsingQRCode in the cache at once.
            Assert.Contains("tabs: Corsa | Mappa | Altimetria | <QR>", app.Do("tap QR CODE"));
            Assert.True((bool)app.CachedRoute(3)["IsUsingQRCode"]);
            app.Do("tap Corsa");
            Assert.Contains("tabs: Corsa | Mappa | Altimetria | <Checkpoints>", app.Do("tap CHECKPOINTS"));
            Assert.False((bool)app.CachedRoute(3)["IsUsingQRCode"]);

            app.Do("tap Inizia percorso");
            app.Do("tap Si");
            app.Do("tap Corsa");
            // Once the route has started, a mode change is refused with an alert and the saved
            // mode stays as it was.
            Assert.Contains("Impossibile cambiare la modalità su un percorso in corso!", app.Do("tap QR CODE"));
            Assert.Contains("tabs: <Corsa> | Mappa | Altimetria | Checkpoints", app.Do("tap Ok"));
            Assert.False((bool)app.CachedRoute(3)["IsUsingQRCode"]);
        }

        [Fact]
        public void QrMode_StartCancelAndEndSetTheTimes_StartAgainClearsTheEnd_ScannedCodeShowsInAlert()
        {
            using var app = new AppSession();
            app.SignIn();
            app.OpenRoute("Valle Strona");
            app.Do("tap Checkpts.");
            app.Do("tap Corsa");
            app.Do("tap QR CODE");

            app.Do("tap Inizia percorso");
            Assert.Contains("== Valle Strona (avviato) ==", app.Do("tap Si"));
            // Start sets BeginTime; cancel resets it to DateTime.MinValue, which marks an unset
            // time in the cache.
            Assert.NotEqual(DateTime.MinValue, (DateTime)app.CachedRoute(3)["BeginTime"]);
            // The scan command shows a QR code to the scanner view, and the decoded text appears
            // in an alert.
            var scanned = app.Do("scan CP-31");
            Assert.Contains("-- alert: Scanned Barcode --", scanned);
            Assert.Contains("CP-31", scanned);
            app.Do("tap OK");

            app.Do("tap Annulla percorso");
            Assert.Contains("== Valle Strona (da fare) ==", app.Do("tap Si"));
            Assert.Equal(DateTime.MinValue, (DateTime)app.CachedRoute(3)["BeginTime"]);

            app.Do("tap Inizia percorso");
            app.Do("tap Si");
            app.Do("tap Fine percorso");
            Assert.Contains("== Valle Strona (fatto, da inviare) ==", app.Do("tap Si"));
            Assert.NotEqual(DateTime.MinValue, (DateTime)app.CachedRoute(3)["EndTime"]);

            // Starting again after an end resets EndTime to MinValue.
            app.Do("tap Inizia percorso");
            Assert.Contains("== Valle Strona (avviato) ==", app.Do("tap Si"));
            Assert.Equal(DateTime.MinValue, (DateTime)app.CachedRoute(3)["EndTime"]);
        }

        [Fact]
        public void Errors_AnErrorMessageShowsInTheErrorePopup()
        {
            using var app = new AppSession();
            app.SignIn();
            app.OpenRoute("Giro del Lago d'Orta");
            app.Do("tap Checkpts.");
            // With the location permission denied, starting fails, the error text shows in the
            // Errore popup, and the route stays to do.
            app.Do("permission deny");

            var error = app.Do("tap Inizia percorso");

            // Carriage returns are dropped so that the multi-line match works with either line
            // ending.
            Assert.Contains("-- popup --\nErrore\nLocalizzazione non abilitata.", error.Replace("\r", ""));
            Assert.Contains("== Giro del Lago d'Orta (da fare) ==", app.Do("tap Ok"));
        }

        [Fact]
        public async Task Photos_CollectionShowsTheCachedPhotos_TapOpensOne()
        {
            // FotoCollectionPage has no caller in the app: the test is the caller, on the app
            // started from MainActivity in this process on its mock data store.
            var home = Directory.CreateTempSubdirectory("percorsi-").FullName;
            // HOME and the mock flag are process-wide while the app runs on a background thread
            // here; test parallelization is off for the assembly, so no other test runs meanwhile.
            Environment.SetEnvironmentVariable("HOME", home);
            App.UseMockDataStore = true;
            var device = new DeviceConsole();
            // Launch reads commands from device.Input and blocks, so it runs on a background
            // thread, and its output goes to the DeviceConsole.
            new Thread(() => Android.StandinDevice.Launch(typeof(Droid.MainActivity).Assembly, device.Input, device)) { IsBackground = true }.Start();
            // Takes the first screen before sending any command, as AppSession does.
            device.NextScreen();
            device.Do("tap Continua");
            device.Do("tap Entra");
            // Gets the routes from the service the app registered with DependencyService and picks
            // the first that has photos.
            var route = new UserPath { Path = (await DependencyService.Get<IServicePercorsi>().PercorsiGet()).First(p => p.Photos != null) };
            var photo = route.Path.Photos[0];
            Directory.CreateDirectory(Path.Combine(home, "Documents", "ImageCache"));
            // Copies the image into the cache under the photo's file name so that the page can
            // load it.
            File.Copy(Path.Combine(AppSession.Root, "stubs/ftp/www.trailsapp.example/app/1_mappa.jpg"), Path.Combine(home, "Documents", "ImageCache", photo.FileName));

            // Navigation runs on the main thread, so the push is queued there rather than done
            // from the test thread.
            Device.BeginInvokeOnMainThread(() => Application.Current.MainPage.Navigation.PushAsync(new FotoCollectionPage(route)));
            // Every command returns the next screen; gps on is used here only to get a screen
            // after the push.
            Assert.Contains($"[image 1: {PlaceholderBytes} bytes, zoom 1]", device.Do("gps on"));

            var opened = device.Do("tap image 1");
            Assert.Contains($"== {photo.Name} ==", opened);
            Assert.Contains($"(image 1: {PlaceholderBytes} bytes, zoom 1)", opened);
            // Once Lines is completed and empty, ReadLine returns null, which the device reads as
            // end of input.
            device.Input.Lines.CompleteAdding();
        }

        [Fact]
        public void GetAspectRectangle_FitsTheImageAndCentresIt()
        {
            // A 200x100 image in a 300x300 box scales by 1.5 to 300x150 and is centred vertically
            // at top 75. A 100x200 image in a 250x100 box at (10,10) scales by 0.5 to 50x100 and
            // is centred horizontally: left 10 + (250-50)/2 = 110.
            Assert.Equal(new SKRect(0, 75, 300, 225), new SKSize(200, 100).GetAspectRectangle(new SKRect(0, 0, 300, 300)));
            Assert.Equal(new SKRect(110, 10, 160, 110), new SKSize(100, 200).GetAspectRectangle(new SKRect(10, 10, 260, 110)));
        }

        [Fact]
        public void RouteIcon_FollowsTypeThenState()
        {
            string Icon(PathTypeEnum type, UserPathStateMachineEnum state) =>
                new UserPathViewModel(new UserPath { Path = new Models.Path { PathType = type }, Status = state }).Icon;

            // The icon name combines the route type, Corsa for bici and MTB for mtb, with the
            // state; IsSendable has no icon and gives an empty string.
            Assert.Equal("stato_percorso_bici_nuovo.svg", Icon(PathTypeEnum.Corsa, UserPathStateMachineEnum.IsNew));
            Assert.Equal("stato_percorso_bici_inviabile.svg", Icon(PathTypeEnum.Corsa, UserPathStateMachineEnum.IsPartiallyCompleted));
            Assert.Equal("stato_percorso_mtb_incorso.svg", Icon(PathTypeEnum.MTB, UserPathStateMachineEnum.IsInProgress));
            Assert.Equal("stato_percorso_mtb_archiviato.svg", Icon(PathTypeEnum.MTB, UserPathStateMachineEnum.IsSent));
            Assert.Equal("", Icon(PathTypeEnum.MTB, UserPathStateMachineEnum.IsSendable));
        }

        [Fact]
        public void DetailsTitle_TellsTheState()
        {
            string Title(DateTime begin, DateTime end, bool sent) =>
                new PathDetailsViewModel { UserPath = new UserPath { Path = new Models.Path { Name = "Giro" }, BeginTime = begin, EndTime = end, IsSent = sent } }.Title;

            // The title comes from the two times and the sent flag, with MinValue meaning unset:
            // no begin is to do, a begin alone is started, and both times set is done, sent or
            // not.
            Assert.Equal("Giro (da fare)", Title(DateTime.MinValue, DateTime.MinValue, false));
            Assert.Equal("Giro (avviato)", Title(DateTime.Now, DateTime.MinValue, false));
            Assert.Equal("Giro (fatto, da inviare)", Title(DateTime.Now, DateTime.Now, false));
            Assert.Equal("Giro (fatto e inviato)", Title(DateTime.Now, DateTime.Now, true));
        }

        /// <summary>Standard input and output of a device run in this process.</summary>
        class DeviceConsole : TextWriter
        {
            /// <summary>
            /// The device's command source; ReadLine blocks until the test adds a command.
            /// </summary>
            public readonly LineReader Input = new LineReader();
            /// <summary>
            /// Finished screens, one for each "&gt;" prompt line the device writes.
            /// </summary>
            readonly BlockingCollection<string> _screens = new BlockingCollection<string>();
            readonly StringBuilder _line = new StringBuilder();
            readonly StringBuilder _screen = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;

            /// <summary>
            /// Only Write(char) is overridden, so all output arrives here one character at a time,
            /// and lines are built up until '\n'.
            /// </summary>
            public override void Write(char value)
            {
                if (value != '\n')
                {
                    _line.Append(value);
                    return;
                }
                var line = _line.ToString().TrimEnd('\r');
                _line.Clear();
                // A line holding only ">" closes the current screen and queues it; any other line
                // is added to the screen.
                if (line != ">")
                {
                    _screen.AppendLine(line);
                    return;
                }
                _screens.Add(_screen.ToString());
                _screen.Clear();
            }

            public string NextScreen()
            {
                // Fails the test if no screen arrives within 60 seconds.
                Assert.True(_screens.TryTake(out var screen, TimeSpan.FromSeconds(60)), "the app did not answer");
                return screen;
            }

            public string Do(string command)
            {
                Input.Lines.Add(command);
                return NextScreen();
            }

            public class LineReader : TextReader
            {
                public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();

                /// <summary>
                /// Waits without a timeout; it returns null only after Lines is completed and
                /// emptied.
                /// </summary>
                public override string ReadLine() => Lines.TryTake(out var line, Timeout.Infinite) ? line : null;
            }
        }
    }
}
