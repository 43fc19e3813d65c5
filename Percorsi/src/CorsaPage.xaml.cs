/*
 * Builds the page, then passes the given UserPath to its CorsaViewModel binding context.
 */
using Xamarin.Forms;

namespace Percorsi
{
    public partial class CorsaPage : ContentPage
    {
        public CorsaPage(UserPath userPath)
        {
            InitializeComponent();
            (BindingContext as CorsaViewModel).UserPath = userPath;
        }
    }
}
