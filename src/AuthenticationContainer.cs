using FreshMvvm;
using MelreRio.PageModels;

namespace MelreRio
{
    /// <summary>
    /// The root shown before sign-in: the login page in a navigation page.
    /// </summary>
    public class AuthenticationContainer : FreshNavigationContainer
    {
        public AuthenticationContainer() : base(FreshPageModelResolver.ResolvePageModel<LoginPageModel>(), nameof(AuthenticationContainer))
        {
        }
    }
}
