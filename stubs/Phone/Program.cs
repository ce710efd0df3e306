// The stand-in phone (host and renderers) for running the app without a device: the host, its commands and Main.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using MelreRio.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("MELRERIO_SERVER");
            var phone = new Phone(string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080/" : url);
            Console.WriteLine(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line == "quit") break;
                Console.WriteLine("> " + line);
                Console.WriteLine(phone.Do(line));
            }
        }
    }

    /// Hosts the app in this process; the thread calling Start and Do is the phone's main thread.
    public partial class Phone
    {
        readonly string serverUrl;
        readonly MainLoop loop = new MainLoop();
        readonly List<string> events = new List<string>();
        readonly List<object> dialogs = new List<object>(); // open AlertArguments / ActionSheetArguments, newest last
        List<Page> shown = new List<Page>();
        Application app;

        public Phone(string serverUrl)
        {
            this.serverUrl = serverUrl.EndsWith("/") ? serverUrl : serverUrl + "/";
            _ = HttpWatch.Instance;
        }

        void Record(string line) { lock (events) events.Add(line); }

        public string Start() => OnMain(() =>
        {
            Device.PlatformServices = new PlatformServices(loop, Record);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesStore());
            DependencyService.RegisterSingleton<IScreenshot>(new Screenshot(Record));
            DependencyService.RegisterSingleton<PlatformSpecificInterface>(new Simulator());
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (p, a) => dialogs.Add(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (p, a) => dialogs.Add(a));
            DalsariaAPI.Instance.BaseAddress = serverUrl;
            app = new MelreRio.App();
            app.SendStart();
            return null;
        });

        public string Do(string command) => OnMain(() =>
        {
            command = command.Trim();
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command.Substring(0, space);
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap": return Tap(rest);
                case "type":
                {
                    var sp = rest.IndexOf(' ');
                    var name = sp < 0 ? rest : rest.Substring(0, sp);
                    var entry = entries.FirstOrDefault(e => Same(e.Name, name)) ?? entries.FirstOrDefault(e => Same(e.Entry.Placeholder, name));
                    if (entry == null) return "no entry named " + name;
                    entry.Entry.Text = sp < 0 ? "" : rest.Substring(sp + 1);
                    return null;
                }
                case "toggle":
                {
                    var s = switches.FirstOrDefault(e => Same(e.Name, rest));
                    if (s == null) return "no switch named " + rest;
                    s.Switch.IsToggled = !s.Switch.IsToggled;
                    return null;
                }
                case "answer":
                {
                    var top = dialogs.LastOrDefault();
                    if (top is AlertArguments a && (rest == a.Accept || rest == a.Cancel)) { dialogs.Remove(a); a.SetResult(rest == a.Accept); return null; }
                    if (top is ActionSheetArguments s && (s.Buttons ?? new string[0]).Concat(new[] { s.Cancel, s.Destruction }).Contains(rest))
                    { dialogs.Remove(s); s.SetResult(rest); return null; }
                    return top == null ? "no alert is open" : "the alert has no button " + rest;
                }
                case "dismiss": // a tap outside the open dialog: an alert answers false, a sheet null
                {
                    var top = dialogs.LastOrDefault();
                    if (top == null) return "no alert is open";
                    dialogs.Remove(top);
                    if (top is AlertArguments a) a.SetResult(false); else ((ActionSheetArguments)top).SetResult(null);
                    return null;
                }
                case "pull":
                    if (pulls.Count == 0) return "nothing to pull";
                    // Only the first pull-to-refresh on screen can be pulled, and it starts
                    // refreshing by a call rather than by a drag gesture.
                    pulls[0].StartRefreshing();
                    return null;
                case "resume":
                    // Sleep and Resume are sent back to back, with no time in the background
                    // between them as there would be on a device.
                    app.SendSleep();
                    app.SendResume();
                    return null;
                case "quit": return null;
                default: return "unknown command: " + command + " (tap, type, toggle, answer, dismiss, pull, resume, quit)";
            }
        });

        string Tap(string what)
        {
            Target t = null;
            if (int.TryParse(what, out var n)) t = n >= 1 && n <= targets.Count ? targets[n - 1] : null;
            else t = targets.FirstOrDefault(x => !x.Row && x.Text == what) ?? targets.FirstOrDefault(x => !x.Row && Same(x.Text, what))
                  ?? targets.FirstOrDefault(x => x.Row && x.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            if (t == null) return "nothing to tap: " + what;
            t.Act();
            return null;
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// Runs the work on this thread as the phone's main thread, pumps until quiet and returns the screen
        /// (or the work's one-line error).
        string OnMain(Func<string> work)
        {
            var previous = SynchronizationContext.Current;
            loop.Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(loop);
            try
            {
                string error = null;
                Run(() => error = work());
                if (error != null) return error;
                // Queued work is taken from the loop's queue here only while a command pumps. Work
                // queued after the pump stops waits for the next command, whereas a device's main
                // loop keeps running it.
                PumpUntilQuiet();
                return Screen();
            }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        void Run(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                var inner = e.GetBaseException();
                Record("ERROR " + inner.GetType().Name + ": " + inner.Message);
                Console.Error.WriteLine(e);
            }
            UpdateShown();
        }

        /// Quiet: nothing queued for 150 ms, no HTTP request in flight and no async void method running
        /// (unless an alert waits for an answer); 3 s without any activity also counts, 15 s at most.
        void PumpUntilQuiet()
        {
            var total = Stopwatch.StartNew();
            var idle = Stopwatch.StartNew();
            // The pump gives up after 15 s even if work is still queued or requests are in flight,
            // unlike a device, which keeps its loop running.
            while (total.ElapsedMilliseconds < 15000)
            {
                if (loop.Queue.TryTake(out var action, 20)) { Run(action); idle.Restart(); continue; }
                bool http = HttpWatch.Instance.InFlight > 0;
                if (http) idle.Restart();
                bool busy = http || (loop.AsyncVoids > 0 && dialogs.Count == 0);
                if (idle.ElapsedMilliseconds >= (busy ? 3000 : 150)) break;
            }
        }

        /// The chain of pages on show: the main page down through the current pages of containers.
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            for (; page != null; page = (page as IPageContainer<Page>)?.CurrentPage) chain.Add(page);
            return chain;
        }

        /// Marks the pages on show as rendered and sends Disappearing/Appearing where the chain changed.
        void UpdateShown()
        {
            var chain = Chain(Application.Current?.MainPage);
            // The host sets IsPlatformEnabled itself on the pages in the chain, as a device's
            // renderers do once they draw a page.
            foreach (var p in chain) p.IsPlatformEnabled = true;
            int i = 0;
            while (i < shown.Count && i < chain.Count && shown[i] == chain[i]) i++;
            if (i == shown.Count && i == chain.Count) return;
            var old = i < shown.Count ? shown[i] : null;
            shown = chain;
            old?.SendDisappearing();
            if (i < chain.Count) chain[i].SendAppearing();
        }
    }
}
