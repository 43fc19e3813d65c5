// Plain stand-in for an Android device: it launches the MainLauncher activity and runs its life
// cycle on one main thread, starts and stops services, has a GPS provider that can be switched off
// and given fixes, answers permission requests (granted unless told to refuse), and shows the top
// page as text after every step, reading one command a line:
//   tap TEXT | type PLACEHOLDER TEXT | back | gps LAT LON | gps off | gps on | sleep | resume | quit
//   scan TEXT (a QR code shown to the camera) | doubletap | pinch SCALE (on the shown image)
//   permission deny | permission grant
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Stopwatch = System.Diagnostics.Stopwatch;
using ZXing.Net.Mobile.Forms;

namespace Android
{
    public class StandinDevice
    {
        public static StandinDevice Current { get; private set; }

        internal readonly LocationManager Locations = new LocationManager();
        internal readonly HashSet<string> Granted = new HashSet<string>();
        internal readonly ConcurrentDictionary<int, Notification> Notifications = new ConcurrentDictionary<int, Notification>();
        internal readonly List<string> Opened = new List<string>();

        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly MainThreadContext _context;
        readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        readonly Dictionary<Service, int> _foreground = new Dictionary<Service, int>();
        readonly List<AlertArguments> _alerts = new List<AlertArguments>();
        readonly TextWriter _out;
        Thread _mainThread;
        Activity _activity;
        List<Page> _shown = new List<Page>();
        bool _refusePermissions;
        bool _ended;
        Exception _failed;
        int _startId;

        StandinDevice(TextWriter output)
        {
            _out = output;
            _context = new MainThreadContext(this);
        }

        /// <summary>Launches the app's MainLauncher activity and runs it until quit, the end of
        /// the input or an exception that escapes the app. Returns 0 when quit, else 1.</summary>
        public static int Launch(Assembly app, TextReader input, TextWriter output)
        {
            var device = Current = new StandinDevice(output);
            return device.Run(app, input);
        }

        int Run(Assembly app, TextReader input)
        {
            _mainThread = Thread.CurrentThread;
            // The app's personal folder, which a device gives every app.
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            SynchronizationContext.SetSynchronizationContext(_context);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => _alerts.Add(alert));

            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() =>
            {
                _activity = (Activity)Activator.CreateInstance(launcher);
                Android.App.Application.Context = _activity;
                _activity.PerformCreate();
                _activity.PerformStart();
                _activity.PerformResume();
            });
            Settle();
            string line;
            while (!_ended && (line = input.ReadLine()) != null)
            {
                _out.WriteLine("$ " + line);
                Post(() => Execute(line.Trim()));
                Settle();
            }
            return _ended && _failed == null ? 0 : 1;
        }

        internal bool OnMainThread => Thread.CurrentThread == _mainThread;

        public void Post(Action action) => _queue.Add(action);

        internal void Quit() => _ended = true;

        /// <summary>The app's last activity finishes: it pauses and stops, and the app ends.</summary>
        internal void Finish(Activity activity)
        {
            // Android's FinishAffinity also destroys the finished activities. Here they are only
            // paused and stopped, and the whole run ends.
            activity.PerformPause();
            activity.PerformStop();
            Quit();
        }

        void RunAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _failed = ex;
                _ended = true;
                _out.WriteLine($"*** the app stopped: {ex.GetType().Name}: {ex.Message}");
            }
        }

        /// <summary>Runs the main thread's work until the app is idle (nothing queued, and no
        /// async work pending unless it waits for the user), then shows the screen.</summary>
        void Settle()
        {
            var clock = Stopwatch.StartNew();
            long quietSince = 0;
            while (!_ended)
            {
                if (_queue.TryTake(out var action, 10))
                {
                    RunAction(action);
                    quietSince = clock.ElapsedMilliseconds;
                    continue;
                }
                if (UpdateAppearing())
                {
                    quietSince = clock.ElapsedMilliseconds;
                    continue;
                }
                bool working = _context.Pending > 0 && _alerts.Count == 0 && ModalStack().Count == 0;
                if (clock.ElapsedMilliseconds - quietSince > (working ? 20000 : 300))
                    break;
            }
            if (!_ended)
                _out.Write(Render());
        }

        static Xamarin.Forms.Application App => Xamarin.Forms.Application.Current;

        static IReadOnlyList<Page> ModalStack() => App?.MainPage?.Navigation.ModalStack ?? new List<Page>();

        static List<Page> ShownChain()
        {
            var chain = new List<Page>();
            for (var page = App?.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        /// <summary>Tells pages that have come on or gone off the screen, as the platform does.</summary>
        bool UpdateAppearing()
        {
            var chain = ShownChain();
            foreach (var page in chain.Concat(ModalStack()))
                page.IsPlatformEnabled = true;
            var gone = _shown.Except(chain).Reverse().ToList();
            var come = chain.Except(_shown).ToList();
            _shown = chain;
            foreach (var page in gone)
                page.SendDisappearing();
            foreach (var page in come)
                page.SendAppearing();
            return gone.Count + come.Count > 0;
        }

        // ---- the screen ----

        class Screen
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<(string Text, Action Tap)> Targets = new List<(string, Action)>();
            public readonly List<Entry> Entries = new List<Entry>();
            public readonly List<Image> Images = new List<Image>();
            public ZXingScannerView Scanner;
        }

        string Render()
        {
            var text = new List<string>();
            foreach (var n in Notifications.OrderBy(n => n.Key))
                text.Add($"(notification) {n.Value.Title}: {n.Value.Text}");
            foreach (var service in _services.Keys)
                text.Add($"(service running) {service.Name}");
            foreach (var opened in Opened)
                text.Add($"(opened) {opened}");
            Opened.Clear();
            foreach (var layer in Layers().AsEnumerable().Reverse())
                text.AddRange(layer.Lines);
            lock (UserDialogs.Showing)
                text.AddRange(UserDialogs.Showing.Select(p => $"-- progress: {p.Title} --"));
            text.Add(">");
            return string.Join(Environment.NewLine, text) + Environment.NewLine;
        }

        /// <summary>What is on the screen, top layer first: alerts, popups, then the page.</summary>
        List<Screen> Layers()
        {
            var layers = new List<Screen>();
            foreach (var alert in _alerts.ToList())
            {
                var screen = new Screen();
                screen.Lines.Add($"-- alert: {alert.Title} --");
                screen.Lines.Add(alert.Message);
                if (alert.Accept != null)
                    AddButton(screen, alert.Accept, () => { _alerts.Remove(alert); alert.SetResult(true); });
                if (alert.Cancel != null)
                    AddButton(screen, alert.Cancel, () => { _alerts.Remove(alert); alert.SetResult(false); });
                layers.Insert(0, screen);
            }
            foreach (var popup in ModalStack().Reverse())
            {
                var screen = new Screen();
                screen.Lines.Add("-- popup --");
                Walk(popup, screen, null, false);
                layers.Add(screen);
            }
            var chain = ShownChain();
            if (chain.Count > 0)
            {
                var page = new Screen();
                var top = chain.Count > 1 && chain[0] is NavigationPage ? chain[1] : chain[0];
                page.Lines.Add($"== {top.Title} ==");
                foreach (var tabbed in chain.OfType<TabbedPage>())
                {
                    page.Lines.Add("tabs: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? $"<{c.Title}>" : c.Title)));
                    foreach (var child in tabbed.Children)
                        page.Targets.Add((child.Title, () => tabbed.CurrentPage = child));
                }
                Walk(chain.Last(), page, null, false);
                layers.Add(page);
            }
            return layers;
        }

        static void AddButton(Screen screen, string text, Action tap)
        {
            screen.Lines.Add($"[{text}]");
            screen.Targets.Add((text, tap));
        }

        void Walk(Element element, Screen screen, TapGestureRecognizer tap, bool inRow)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element is View view)
                tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == 1) ?? tap;
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    screen.Lines.Add(label.Text);
                    break;
                case Entry entry:
                    screen.Lines.Add($"<{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}>");
                    screen.Entries.Add(entry);
                    break;
                case Button button:
                    screen.Lines.Add($"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"));
                    screen.Targets.Add((button.Text, () => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); }));
                    break;
                case Image image:
                    DescribeImage(image, screen, tap, inRow);
                    break;
                case ZXingScannerView scanner:
                    screen.Lines.Add("(camera)");
                    screen.Scanner = scanner;
                    break;
                case ListView list:
                    WalkRows(list, screen);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, screen, tap, inRow);
        }

        void DescribeImage(Image image, Screen screen, TapGestureRecognizer tap, bool inRow)
        {
            string name;
            switch (image.Source)
            {
                case FileImageSource file:
                    name = file.File;
                    break;
                case StreamImageSource stream:
                    screen.Images.Add(image);
                    using (var content = stream.Stream(CancellationToken.None).Result)
                        name = $"image {screen.Images.Count}: " + (content == null ? "none" : $"{content.Length} bytes") + $", zoom {image.Scale.ToString(CultureInfo.InvariantCulture)}";
                    break;
                default:
                    return;
            }
            if (tap != null)
            {
                var tapped = (View)image;
                screen.Lines.Add($"[{name}]");
                screen.Targets.Add((name.Split(':')[0], () => tap.SendTapped(tapped)));
            }
            else if (inRow || image.Source is StreamImageSource)
            {
                screen.Lines.Add($"({name})");
            }
        }

        void WalkRows(ListView list, Screen screen)
        {
            var items = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            for (int i = 0; i < items.Count; i++)
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                cell.Parent = list;
                cell.BindingContext = items[i];
                var row = new Screen();
                Walk(cell.View, row, null, true);
                var text = string.Join(" ", row.Lines);
                screen.Lines.Add("- " + text);
                int index = i;
                foreach (var part in row.Lines.Append(text))
                    screen.Targets.Add((part.Trim('(', ')'), () => list.NotifyRowTapped(index, cell)));
            }
        }

        // ---- the commands ----

        void Execute(string command)
        {
            var words = command.Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "tap":
                    var target = Layers().SelectMany(l => l.Targets).FirstOrDefault(t => t.Text == rest);
                    if (target.Tap == null)
                        _out.WriteLine($"(nothing to tap: {rest})");
                    else
                        target.Tap();
                    break;
                case "type":
                    var page = Layers().Last();
                    var entry = page.Entries.Where(e => e.Placeholder != null && rest.StartsWith(e.Placeholder)).OrderByDescending(e => e.Placeholder.Length).FirstOrDefault();
                    if (entry == null)
                        _out.WriteLine($"(no field for: {rest})");
                    else
                        entry.Text = rest.Substring(entry.Placeholder.Length).Trim();
                    break;
                case "back":
                    if (App?.MainPage is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1 && ModalStack().Count == 0)
                        navigation.PopAsync();
                    break;
                case "gps":
                    if (rest == "off" || rest == "on")
                    {
                        Locations.SetGps(rest == "on");
                    }
                    else
                    {
                        var position = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Locations.Fix(double.Parse(position[0], CultureInfo.InvariantCulture), double.Parse(position[1], CultureInfo.InvariantCulture));
                    }
                    break;
                case "sleep":
                    _activity.PerformPause();
                    _activity.PerformStop();
                    break;
                case "resume":
                    _activity.PerformStart();
                    _activity.PerformResume();
                    break;
                case "scan":
                    Layers().Last().Scanner?.ShowCode(rest);
                    break;
                case "doubletap":
                    var zoomable = Layers().Last().Images.FirstOrDefault();
                    zoomable?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(t => t.NumberOfTapsRequired == 2)?.SendTapped(zoomable);
                    break;
                case "pinch":
                    var pinched = Layers().Last().Images.FirstOrDefault();
                    var pinch = pinched?.GestureRecognizers.OfType<PinchGestureRecognizer>().FirstOrDefault();
                    if (pinch != null)
                    {
                        pinch.SendPinchStarted(pinched, Point.Zero);
                        pinch.SendPinch(pinched, double.Parse(rest, CultureInfo.InvariantCulture), Point.Zero);
                        pinch.SendPinchEnded(pinched);
                    }
                    break;
                case "permission":
                    // Deny also drops every earlier grant while the app keeps running. Android
                    // ends the app's process when a granted runtime permission is revoked.
                    _refusePermissions = rest == "deny";
                    if (_refusePermissions)
                        Granted.Clear();
                    break;
                case "quit":
                    _ended = true;
                    break;
                default:
                    _out.WriteLine($"(unknown command: {command})");
                    break;
            }
        }

        // ---- what the Android API hands to the device ----

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // No dialog appears, unlike Android. Every requested permission is granted unless
            // "permission deny" was given, and the answer comes back later through the main queue.
            Post(() =>
            {
                if (!_refusePermissions)
                    Granted.UnionWith(permissions);
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
            });
        }

        /// <summary>
        /// Android would launch the activity or settings screen. Here only the action, or else the
        /// class name, is listed as "(opened)" on the next screen, and nothing is started.
        /// </summary>
        internal void StartActivity(Intent intent) => Opened.Add(intent.Action ?? intent.ComponentType?.Name);

        internal void StartService(Intent intent)
        {
            // Android creates the service and calls OnCreate and OnStartCommand later on the main
            // thread. Here both run at once inside the caller's StartService call. A second start
            // reuses the same instance, as on Android.
            if (!_services.TryGetValue(intent.ComponentType, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.ComponentType);
                _services[intent.ComponentType] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++_startId);
        }

        internal bool StopService(Type type)
        {
            if (type == null || !_services.Remove(type, out var service))
                return false;
            service.OnDestroy();
            return true;
        }

        internal void StartForeground(Service service, int id, Notification notification)
        {
            _foreground[service] = id;
            Notifications[id] = notification;
        }

        internal void RemoveForegroundNotification(Service service)
        {
            if (_foreground.Remove(service, out var id))
                Notifications.TryRemove(id, out _);
        }

        /// <summary>The main thread's context: posts go to the device's queue, and async void
        /// methods that have not finished are counted.</summary>
        class MainThreadContext : SynchronizationContext
        {
            readonly StandinDevice _device;
            int _pending;

            public MainThreadContext(StandinDevice device) { _device = device; }

            public int Pending => Volatile.Read(ref _pending);

            public override void Post(SendOrPostCallback d, object state) => _device.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_device.OnMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _device.Post(() => { try { d(state); } finally { done.Set(); } });
                    done.Wait();
                }
            }

            public override void OperationStarted() => Interlocked.Increment(ref _pending);
            public override void OperationCompleted() => Interlocked.Decrement(ref _pending);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
