/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using ObbeVan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ObbeVan.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            // Builds the controls declared in the paired XAML, so run it before using them.
            InitializeComponent();
        }
    }
}
