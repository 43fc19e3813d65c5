/*
 * Shows the home screen without a navigation bar and keeps the view model's location status
 * current, refreshing it each time the page appears and on app-resume messages received while the
 * page is visible.
 */
using Plugin.Settings;
using System;
using Xamarin.Forms;

namespace Percorsi
{
    public partial class HomePage : ContentPage
    {       
        private HomeViewModel _vm;        
        
        public HomePage()
        {
            InitializeComponent ();
            NavigationPage.SetBackButtonTitle(this, "");
            NavigationPage.SetHasNavigationBar(this, false);

            // Read after InitializeComponent; the context must be a HomeViewModel, or later calls
            // on _vm fail.
            _vm = this.BindingContext as HomeViewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.RefreshLocationStatus();

            MessagingCenter.Subscribe<MessageBroadcaster>(this, MessageKeys.Message_AppResume, (obj) =>
            {
                _vm.RefreshLocationStatus();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so resume refreshes stop once the page
            // is hidden.
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, MessageKeys.Message_AppResume);
        }
    }
}
