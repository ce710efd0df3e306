/*
 * Shows a content page built from its XAML, hiding the navigation bar.
 */
using Xamarin.Forms;

namespace MelreRio.Pages
{
    public partial class EmptyPage : ContentPage
    {

        public EmptyPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
