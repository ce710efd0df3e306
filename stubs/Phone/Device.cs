// The stand-in phone (host and renderers) for running the app without a device: main loop, platform and device services.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelreRio.Services;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// The main thread's queue: Post enqueues; async void methods are counted.
    class MainLoop : SynchronizationContext
    {
        public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        public int AsyncVoids;
        public Thread Thread;
        public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            using (var done = new ManualResetEventSlim()) { Queue.Add(() => { try { d(state); } finally { done.Set(); } }); done.Wait(); }
        }
        public override void OperationStarted() => Interlocked.Increment(ref AsyncVoids);
        public override void OperationCompleted() => Interlocked.Decrement(ref AsyncVoids);
        public override SynchronizationContext CreateCopy() => this;
    }

    /// Counts HTTP requests in flight (the app's calls to the server), so the phone waits for them.
    class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static readonly HttpWatch Instance = new HttpWatch();
        public int InFlight;
        HttpWatch() => DiagnosticListener.AllListeners.Subscribe(this);
        public void OnNext(DiagnosticListener l) { if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this, (n, a, b) => true); }
        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
        }
        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    class PhoneInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    /// Finishes every animation at the next turn of the loop.
    class PhoneTicker : Ticker
    {
        readonly MainLoop loop; bool on;
        public PhoneTicker(MainLoop loop) => this.loop = loop;
        protected override void EnableTimer() { on = true; loop.Post(_ => Tick(), null); }
        protected override void DisableTimer() => on = false;
        /// <summary>
        /// Each tick reports 100000 ms as passed, so any running animation ends at once, while the
        /// Android ticker signals the real time passed per frame.
        /// </summary>
        void Tick() { if (!on) return; SendSignals(100000); if (on) loop.Post(_ => Tick(), null); }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop; readonly Action<string> record;
        public PlatformServices(MainLoop loop, Action<string> record) { this.loop = loop; this.record = record; }
        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// The theme is always light here, whereas Xamarin.Forms on Android reports the system's
        /// theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public void BeginInvokeOnMainThread(Action action) => loop.Queue.Add(action);
        public Ticker CreateTicker() => new PhoneTicker(loop);
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) =>
            size switch { NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 20, NamedSize.Title => 24, NamedSize.Header => 22, _ => 14 };
        public Color GetNamedColor(string name) => Color.Default;
        /// <summary>
        /// This gives a null stream for every URI, where Xamarin.Forms on Android downloads the
        /// URI's content.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);
        public IIsolatedStorageFile GetUserStoreForApplication() => new Store();
        public void OpenUriAction(Uri uri) => record("Opened " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Queue.Add(() => { if (!callback()) timer.Dispose(); else timer.Change(interval, Timeout.InfiniteTimeSpan); }),
                null, interval, Timeout.InfiniteTimeSpan);
        }
        public void QuitApplication() => record("Quit");
        /// <summary>
        /// Every view measures 100 by 20 whatever the constraints, unlike the Android renderers,
        /// which measure the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));
    }

    /// The app's private storage (image cache): a folder under the temp folder.
    class Store : IIsolatedStorageFile
    {
        static readonly string root = Path.Combine(Path.GetTempPath(), "melrerio-phone-store");
        static string P(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(path)));
            return Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    class PropertiesStore : IDeserializer
    {
        IDictionary<string, object> saved = new Dictionary<string, object>();
        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult(saved);
        /// <summary>
        /// Properties are kept only in memory, so Application.Properties is lost when the process
        /// ends, unlike Xamarin.Forms, which writes them to a file in the app's storage.
        /// </summary>
        public Task SerializePropertiesAsync(IDictionary<string, object> properties) { saved = new Dictionary<string, object>(properties); return Task.CompletedTask; }
    }

    class Simulator : PlatformSpecificInterface
    {
        public bool CheckIfSimulator() => true;
    }

    /// Screen capture (a blank phone-sized picture) and the share sheet (writes the image to the data folder).
    class Screenshot : IScreenshot
    {
        readonly Action<string> record; int count;
        public Screenshot(Action<string> record) => this.record = record;

        public static string DataFolder()
        {
            var dir = Environment.GetEnvironmentVariable("MELRERIO_DATA");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melrerio");
            Directory.CreateDirectory(dir);
            return dir;
        }

        public Task<byte[]> CaptureAsync()
        {
            using (var bitmap = new SKBitmap(720, 1280))
            {
                bitmap.Erase(SKColors.Black);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                    return Task.FromResult(data.ToArray());
            }
        }

        public async Task<string> CaptureAndSaveAsync()
        {
            var path = Path.Combine(DataFolder(), "screenshot-" + (++count) + ".png");
            File.WriteAllBytes(path, await CaptureAsync());
            return path;
        }

        public async Task<int> Share(string subject, string message, ImageSource image)
        {
            var path = Path.Combine(DataFolder(), "shared-" + (++count) + ".png");
            using (var stream = await ((StreamImageSource)image).Stream(CancellationToken.None))
            using (var file = File.Create(path))
                await stream.CopyToAsync(file);
            record("Shared: " + subject + " | " + message?.Replace("\n", " ") + " | " + path);
            return 1;
        }
    }
}
