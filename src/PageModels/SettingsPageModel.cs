/*
 * A tab page model that adds nothing to TabTemplatePageModel.
 */
using Xamarin.Forms;
using FreshMvvm;
using MelreRio.Services;
using MelreRio.Pages;
using Xamarin.Essentials;

namespace MelreRio.PageModels
{
    public class SettingsPageModel : TabTemplatePageModel
    {
		public SettingsPageModel()
        {
        }
    }
}
