/*
 * Shows a user path's photos as a scrollable, wrapping grid of tappable thumbnails. Each
 * thumbnail's image comes from the cache provider resolved through DependencyService. One shared
 * tap recognizer serves every thumbnail. A tap broadcasts a navigation message to the photo view,
 * carrying the tapped thumbnail's photo.
 */
using Percorsi.Models;
using Xamarin.Forms;

namespace Percorsi
{
    public class FotoCollectionPage : ContentPage
    {
        UserPath _userPath;
        TapGestureRecognizer tapGestureRecognizer;

        ICacheProvider cacheProvider ;
        public FotoCollectionPage(UserPath userPath)
        {
            cacheProvider = DependencyService.Get<ICacheProvider>();
            _userPath = userPath;


            tapGestureRecognizer = new TapGestureRecognizer();
            // The sender is the tapped CachedImage, and the BindingContext set below tells which
            // photo to send.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                MessagingCenter.Send<MessageBroadcaster, NavigationItem>(MessageBroadcaster.Instance, MessageKeys.Message_NavigateTo, new NavigationItem
                {
                    View = Views.FotoView,
                    Parameter = (s as FFImageLoading.Forms.CachedImage).BindingContext as Photo
                });
            };


            var flexLayout = new FlexLayout() { Wrap = FlexWrap.Wrap, AlignItems = FlexAlignItems.Center, JustifyContent = FlexJustify.SpaceEvenly, };
            // A null Path or Photos leaves the layout empty, so the page shows an empty scroll
            // view.
            if (_userPath.Path != null && _userPath.Path.Photos != null)
            {
                foreach (var photo in _userPath.Path.Photos)
                {
                    // The source factory calls cacheProvider.ImageLoad only when the image loads;
                    // each 150 by 150 thumbnail is downsampled and stretched to fill.
                    var cachedImage =
                        new FFImageLoading.Forms.CachedImage()
                        {
                            HeightRequest = 150,
                            WidthRequest = 150,
                            Margin = new Thickness(5),
                            DownsampleToViewSize = true,
                            Aspect = Aspect.Fill,
                            BindingContext = photo,
                            Source = Xamarin.Forms.ImageSource.FromStream(() => cacheProvider.ImageLoad(photo))
                        };
                    cachedImage.GestureRecognizers.Add(tapGestureRecognizer);
                    flexLayout.Children.Add(cachedImage);
                }
            }

            var scrollview = new ScrollView { Content = flexLayout };

            this.Content = scrollview;




        }






        /// <summary>
        /// Both overrides only call the base implementation.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

    }
}
