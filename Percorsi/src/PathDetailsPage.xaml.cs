/*
 * Shows the details of one user path as a tabbed page and keeps its last tab in line with the
 * path's checkpoint or QR-code mode. The constructor hands the path to the page's
 * PathDetailsViewModel. While the page is visible it listens on MessagingCenter for two
 * MessageBroadcaster messages. A mode change swaps the last tab, and a state change refreshes the
 * view model title. Subscribing in OnAppearing and unsubscribing in OnDisappearing limits the
 * handlers to the time the page is shown.
 */
namespace Percorsi
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Path details page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PathDetailsPage : TabbedPage
    {
        /// <summary>
        /// The user path.
        /// </summary>
        UserPath _userPath;
        
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:Percorsi.PathDetailsPage"/> class.
        /// </summary>
        /// <param name="userPath">User path.</param>
        public PathDetailsPage(UserPath userPath)
        {
            _userPath = userPath;
            // An empty string leaves the back button on pages pushed from this one without this
            // page's title.
            NavigationPage.SetBackButtonTitle(this, "");
            // The cast below needs the binding context to be a PathDetailsViewModel once this call
            // returns; otherwise the `as` yields null and the assignment throws a
            // NullReferenceException.
            InitializeComponent();

            (this.BindingContext as PathDetailsViewModel).UserPath = userPath;
        }

        /// <summary>
        /// Raises the appearing event.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<MessageBroadcaster, bool>(this, MessageKeys.Message_ChangePathMode, async (s, qrMode) =>
            {
                if (_userPath == null)
                    return;

                // When the requested mode already matches, no tab is rebuilt and only the
                // selection below runs.
                if (_userPath.IsUsingQRCode != qrMode)
                {
                    // DateTime.MinValue marks an unset time, so a path that has begun but not
                    // ended is in progress and keeps its mode. Paths not yet begun or already
                    // finished may switch.
                    if (_userPath.BeginTime != System.DateTime.MinValue && _userPath.EndTime == System.DateTime.MinValue)
                    {
                        await DialogHelper.AlertAsync("Impossibile cambiare la modalità su un percorso in corso!", "Errore", Application.Current.MainPage.Navigation);
                        return;
                    }


                    _userPath.IsUsingQRCode = qrMode;
                    // The whole path collection from IServicePercorsi is cached again, not just
                    // this path, so the changed flag is persisted with it.
                    await DependencyService.Get<ICacheProvider>().PathsCache(DependencyService.Get<IServicePercorsi>().Paths);

                    // Assumes the mode tab is always the last child; removing it before adding its
                    // replacement keeps the tab count unchanged.
                    this.Children.RemoveAt(this.Children.Count - 1);
                    // Checkpoint mode adds the Checkpoints tab, QR-code mode the QR tab.
                    if (!qrMode)
                    {
                        this.Children.Add(new CheckPointsPage((this.BindingContext as PathDetailsViewModel).UserPath)
                        {
                            Title = "Checkpoints",
                            Icon = new FileImageSource() { File = "ico_beenhere" }
                        });
                    }
                    else
                    {
                        this.Children.Add(new QRCodePage((this.BindingContext as PathDetailsViewModel).UserPath)
                        {
                            Title = "QR",
                            Icon = new FileImageSource() { File = "ico_qrcode" }
                        });
                    }
                }

                // Selects the last tab whether or not the mode changed.
                this.CurrentPage = this.Children[this.Children.Count - 1];

            });


            // The payload is ignored, so any path's state change recomputes this page's title.
            MessagingCenter.Subscribe<MessageBroadcaster, UserPath>(this, MessageKeys.Message_PathChangedState, (s, e) =>
            {
                (this.BindingContext as PathDetailsViewModel).SetTitle();
            });
        }


        /// <summary>
        /// Raises the disappearing event.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<MessageBroadcaster, bool>(this, MessageKeys.Message_ChangePathMode);
            // Keyed by this page, so the other open pages keep their own handlers.
            MessagingCenter.Unsubscribe<MessageBroadcaster, UserPath>(this, MessageKeys.Message_PathChangedState);
        }
    }
}
