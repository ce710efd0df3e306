// Stand-in for FreshMvvm (not served on NuGet): only the page models, core methods, resolver and containers MelreRio calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IPageModelCoreMethods CoreMethods { get; set; }
        public Page CurrentPage { get; set; }
        public virtual void Init(object initData) { }
    }

    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PopToRoot(bool animate = true);
        void SwitchOutRootNavigation(string navigationServiceName);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        readonly Page currentPage;
        readonly FreshBasePageModel pageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            this.currentPage = currentPage;
            this.pageModel = pageModel;
        }

        public Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            // The modal argument is ignored here and the page is always pushed onto the navigation
            // stack, whereas FreshMvvm pushes it modally when modal is true.
            return currentPage.Navigation.PushAsync(FreshPageModelResolver.ResolvePageModel<T>(data), animate);
        }

        public Task PopToRoot(bool animate = true)
        {
            return currentPage.Navigation.PopToRootAsync(animate);
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            Application.Current.MainPage = Containers.Get(navigationServiceName);
        }
    }

    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
        {
            // Page model and page are made with Activator here, so both need public parameterless
            // constructors; FreshMvvm resolves them through its IoC container.
            var pageModel = (T)Activator.CreateInstance(typeof(T));
            var name = typeof(T).FullName.Replace(".PageModels.", ".Pages.");
            if (name.EndsWith("PageModel"))
                name = name.Substring(0, name.Length - "Model".Length);
            var pageType = typeof(T).Assembly.GetType(name)
                ?? throw new InvalidOperationException("No page " + name + " for " + typeof(T).FullName);
            var page = (Page)Activator.CreateInstance(pageType);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }
    }

    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page, string navigationServiceName) : base(page)
        {
            Containers.Register(navigationServiceName, this);
        }
    }

    public class FreshTabbedNavigationContainer : TabbedPage
    {
        public FreshTabbedNavigationContainer(string navigationServiceName)
        {
            Containers.Register(navigationServiceName, this);
        }

        public Page AddTab<T>(string title, string icon, object data = null) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            Children.Add(new NavigationPage(page) { Title = title, IconImageSource = icon });
            return page;
        }
    }

    static class Containers
    {
        static readonly Dictionary<string, Page> byName = new Dictionary<string, Page>();

        public static void Register(string name, Page container)
        {
            lock (byName) byName[name] = container;
        }

        public static Page Get(string name)
        {
            lock (byName)
                return byName.TryGetValue(name, out var page) ? page : throw new InvalidOperationException("No navigation container named " + name);
        }
    }
}
