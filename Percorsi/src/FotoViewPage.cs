/*
 * Shows one photo full-screen, titled with its name, in a zoomable image that fits the page and
 * zooms by pinch or double tap. The image stream is taken from the registered ICacheProvider, and
 * on Android the navigation bar is hidden.
 */
using FFImageLoading.Forms.Platform;
using Percorsi;
using Percorsi.Models;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Percorsi
{
    /// <summary>
    ///     Pagina di visualizzazione della foto
    /// </summary>
    public class FotoViewPage : ContentPage
    {
        /// <summary>
        ///     Costruttore
        /// </summary>
        public FotoViewPage(Photo photo)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            Title = photo.Name;

            //Fix back button alignment on android
            if (Device.RuntimePlatform == Device.Android)
            {
                Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            }

            // The stream factory runs when the image source is read, so ICacheProvider is looked
            // up at load time rather than here.
            var image = new ZoomableImage
            {
                ZoomEnabled = true,
                DoubleTapToZoomEnabled = true,
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromStream(() => DependencyService.Get<ICacheProvider>().ImageLoad(photo))
            };

            Content = image;
        }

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
