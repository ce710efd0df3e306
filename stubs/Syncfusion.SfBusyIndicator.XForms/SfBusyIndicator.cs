// Stand-in for Syncfusion's SfBusyIndicator (not served on NuGet): only the members MelreRio sets.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes { Ball, Box }

    public class SfBusyIndicator : View
    {
        public string Title { get; set; }
        public Color TextColor { get; set; }
        public AnimationTypes AnimationType { get; set; }
    }
}
