/*
 * Declares an empty Xamarin.Forms page whose constructor sets no content.
 */
using Xamarin.Forms;

namespace Percorsi
{
    public class AltimetriaPage : ContentPage
    {
        public AltimetriaPage()
        {
        }
    }
}
