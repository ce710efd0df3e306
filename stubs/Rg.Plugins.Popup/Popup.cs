// Stand-in for Rg.Plugins.Popup (not served on NuGet): PopupPage and a plain popup stack.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new Stack();

        class Stack : IPopupNavigation
        {
            readonly List<PopupPage> pages = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (pages) return pages.ToArray(); }
            }

            /// <summary>
            /// The page is only added to the list: animate is ignored and nothing is shown, whereas
            /// the real service displays the popup over the app.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (pages) pages.Add(page);
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                lock (pages)
                    if (pages.Count > 0)
                        pages.RemoveAt(pages.Count - 1);
                return Task.CompletedTask;
            }
        }
    }
}
