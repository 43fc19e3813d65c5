/*
 * Defines a Xamarin.Forms page whose layout comes from compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Percorsi.Models;

namespace Percorsi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserProfilePage : ContentPage
    {
        public UserProfilePage()
        {
            // Builds the XAML-declared controls, so named elements stay null before this call.
            InitializeComponent();
        }
    }
}
