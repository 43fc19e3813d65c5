/*
 * Defines a Xamarin.Forms content page whose constructor sets no content or layout.
 */
using Xamarin.Forms;

namespace Percorsi
{
    public class MappaPage:ContentPage
    {
        public MappaPage ()
        {

        }

    }
}
