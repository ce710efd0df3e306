/*
 * A page model with no members of its own beyond its FreshMvvm base.
 */
using Xamarin.Forms;
using FreshMvvm;
using MelreRio.Pages;

namespace MelreRio.PageModels
{
    public class EmptyPageModel : FreshBasePageModel
    {
		public EmptyPageModel()
        {
            
        }


    }
}
