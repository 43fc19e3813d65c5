/*
 * Runs the app as an external process through stubs/start.sh and talks to it over standard input
 * and output: each command is one input line, and each screen is the output lines up to a line
 * holding only ">". The constructor reads the first screen, so Screen is ready before any Do call,
 * while standard error is collected in the background as the server log. Helper properties read
 * the settings file and the routes cache from the session's Documents folder. Dispose asks the app
 * to quit before killing it, and the assembly attribute runs tests one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Percorsi.Tests
{
    /// <summary>
    /// The app as a user has it: stubs/start.sh starts the club server and the FTP image store and
    /// launches MainActivity on the stand-in device, with HOME in a folder of the test's own.
    /// Do sends one device command and returns the screen that follows it.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        /// <summary>
        /// Found once by walking up from the test binaries to the folder that holds Percorsi.sln;
        /// the start script and the files under stubs are resolved from there.
        /// </summary>
        public static readonly string Root = FindRoot();

        readonly Process _process;
        readonly StringBuilder _serverLog = new StringBuilder();

        /// <summary>
        /// The token lifetime and the state file path reach the started processes as environment
        /// variables; a short lifetime lets a test watch a token expire.
        /// </summary>
        public AppSession(string home = null, string appArgs = "", int tokenLifetimeSeconds = 3600)
        {
            Home = home ?? Directory.CreateTempSubdirectory("percorsi-").FullName;
            var start = new ProcessStartInfo("bash", "stubs/start.sh " + appArgs)
            {
                WorkingDirectory = Root,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.Environment["HOME"] = Home;
            start.Environment["TokenLifetimeSeconds"] = tokenLifetimeSeconds.ToString();
            start.Environment["StateFile"] = Path.Combine(Home, "club-state.json");
            _process = Process.Start(start);
            // Standard error is read asynchronously into _serverLog under a lock, because the
            // handler runs on another thread while ServerLog may be read.
            _process.ErrorDataReceived += (s, e) => { lock (_serverLog) _serverLog.AppendLine(e.Data); };
            _process.BeginErrorReadLine();
            Screen = ReadScreen();
        }

        public string Home { get; }

        public string Personal => Path.Combine(Home, "Documents");

        public string Screen { get; private set; }

        public string ServerLog { get { lock (_serverLog) return _serverLog.ToString(); } }

        public string SettingsText => File.Exists(Path.Combine(Personal, "settings.json")) ? File.ReadAllText(Path.Combine(Personal, "settings.json")) : "";

        /// <summary>The routes as the app keeps them in its cache.</summary>
        public JArray CachedRoutes => JArray.Parse(File.ReadAllText(Path.Combine(Personal, "MainData", "percorsi")));

        /// <summary>
        /// A linear search that rereads the cache file on every call; it returns null when no route
        /// has that IdPath.
        /// </summary>
        public JObject CachedRoute(int idPath)
        {
            foreach (JObject route in CachedRoutes)
                if ((int)route["Path"]["IdPath"] == idPath)
                    return route;
            return null;
        }

        /// <summary>
        /// Waits up to 15 seconds for the app process to exit; false means it is still running.
        /// </summary>
        public bool Ended => _process.WaitForExit(15000);

        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            // Screen is set only here and in the constructor, so it always holds the latest
            // screen.
            return Screen = ReadScreen();
        }

        public string SignIn(string user = "mario", string password = "salita2026")
        {
            Do("tap Continua");
            Do("type Inserire il nome utente " + user);
            Do("type Inserire la password " + password);
            return Do("tap Entra");
        }

        /// <summary>From the home page: receives the routes and opens one of them.</summary>
        public string OpenRoute(string name, bool receive = true)
        {
            if (receive)
                Do("tap ico_2_ricevi.svg");
            Do("tap ic_directions_bike.svg");
            return Do("tap " + name);
        }

        /// <summary>From a route's details: starts it in checkpoint mode, confirmed.</summary>
        public string StartRide()
        {
            Do("tap Checkpts.");
            Do("tap Inizia percorso");
            return Do("tap Si");
        }

        string ReadScreen()
        {
            // The read runs on a task so that a hung app can be timed out; ReadLine blocks until a
            // line arrives, and a null at end of stream also ends the screen.
            var read = Task.Run(() =>
            {
                var screen = new StringBuilder();
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null && line != ">")
                    screen.AppendLine(line);
                return screen.ToString();
            });
            // After 90 seconds the whole process tree is killed, which also releases the pending
            // read.
            if (!read.Wait(TimeSpan.FromSeconds(90)))
            {
                _process.Kill(true);
                throw new TimeoutException("the app did not answer");
            }
            return read.Result;
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // If no ancestor holds the solution file, dir becomes null and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "Percorsi.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public void Dispose()
        {
            try
            {
                // Writing quit can throw IOException when the app has already ended, as after
                // Esci; that case is ignored.
                _process.StandardInput.WriteLine("quit");
                _process.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!_process.WaitForExit(20000))
                _process.Kill(true);
        }
    }
}
