/*
 * Shows a path's checkpoints by handing the given UserPath to the view model that the XAML sets as
 * BindingContext. While the page is visible, messages replace that path with updated state, or
 * reassign it after the app resumes.
 */
using Percorsi.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Percorsi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CheckPointsPage : ContentPage
    {
        public CheckPointsPage(UserPath userPath)
        {
            // Must run before the cast below, since the view model is the BindingContext created
            // by the XAML.
            InitializeComponent();
            (BindingContext as CheckPointsViewModel).UserPath = userPath;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<MessageBroadcaster, UserPath>(this, MessageKeys.Message_PathChangedState, (sender, path) =>
            {
                (BindingContext as CheckPointsViewModel).UserPath = path;
            });

            // Reassigns the current path to itself so the view model's UserPath setter runs again
            // on resume.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, MessageKeys.Message_AppResume, (obj) =>
            {
                (BindingContext as CheckPointsViewModel).UserPath = (BindingContext as CheckPointsViewModel).UserPath;
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing here pairs with OnAppearing, so each showing of the page holds only
            // one subscription per message.
            MessagingCenter.Unsubscribe<MessageBroadcaster, UserPath>(this, MessageKeys.Message_PathChangedState);
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, MessageKeys.Message_AppResume);

        }
    }
}
