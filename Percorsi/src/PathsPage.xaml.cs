/*
 * Shows the path list bound to a PathsViewModel. The list is rebuilt each time the page appears,
 * and also whenever a path-state-changed message arrives while the page is visible. The
 * subscription is removed on disappearing, so a hidden page does not refresh and repeated
 * appearances do not stack handlers.
 */
using System;
using System.Runtime.CompilerServices;
using Percorsi.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Percorsi
{
    public partial class PathsPage : ContentPage
    {
        public PathsPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as PathsViewModel).Refresh();

            MessagingCenter.Subscribe<MessageBroadcaster, UserPath>(this, MessageKeys.Message_PathChangedState, (s, e) => {
                (BindingContext as PathsViewModel).Refresh();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<MessageBroadcaster, UserPath>(this, MessageKeys.Message_PathChangedState);
        }
    }
}
