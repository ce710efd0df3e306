/*
 * Builds a popup page whose only content is a centred loading indicator with a translucent black
 * background and the title "Loading…".
 */
using Rg.Plugins.Popup.Pages;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelreRio.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUp : PopupPage
	{
		public PopUp ()
		{
		    InitializeComponent();
		    var indicator = new SfBusyIndicator
		    {
		        BackgroundColor = Color.FromHex("#C0000000"),
		        TextColor = Color.White,
		        Title = "Loading…"
		    };
		    // The animation is picked per platform, and any other platform keeps the indicator's
		    // default animation.
		    if (Device.RuntimePlatform == "iOS")
		        indicator.AnimationType = AnimationTypes.Ball;
		    else if (Device.RuntimePlatform == "Android")
		        indicator.AnimationType = AnimationTypes.Box;

		    // Setting Content here replaces whatever InitializeComponent built from the XAML.
		    Content = new StackLayout 
		    { 
		        Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Children = { indicator }
		    };
		}
	}
}
