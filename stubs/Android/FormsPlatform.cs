// Plain stand-in for the Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init
// installs platform services that run on the stand-in device's main thread, and
// FormsAppCompatActivity hands the activity's life cycle to the Forms application.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// activity and bundle are not used here. Only the platform services and the system
        /// resources provider below are installed.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new StandinPlatformServices();
            DependencyService.Register<ISystemResourcesProvider, StandinSystemResources>();
        }

        class StandinSystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Ends every animation at once: each tick jumps far past its end.</summary>
        class ImmediateTicker : Ticker
        {
            bool _enabled;
            protected override void EnableTimer()
            {
                _enabled = true;
                StandinDevice.Current.Post(() => { for (int i = 0; i < 10 && _enabled; i++) SendSignals(100000); });
            }
            protected override void DisableTimer() => _enabled = false;
        }

        class StandinPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !StandinDevice.Current.OnMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light here, whatever theme the device uses.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => StandinDevice.Current.Post(action);
            public Ticker CreateTicker() => new ImmediateTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => StandinDevice.Current.Opened.Add(uri.ToString());
            public void QuitApplication() => StandinDevice.Current.Quit();
            /// <summary>
            /// Every view measures 100 by 20 here, whatever its content and constraints. On
            /// Android, Forms measures the native control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => StandinDevice.Current.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
            }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application _application;
        bool _started;
        bool _paused;

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            _application = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_started)
                return;
            _started = true;
            _application?.SendStart();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!_paused)
                return;
            _paused = false;
            _application?.SendResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }
    }
}
