// Replacement for Xamarin.Essentials (its netstandard build throws): Preferences, SecureStorage and VersionTracking kept as JSON files in $MELRERIO_DATA.
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    static class JsonStore
    {
        static readonly object gate = new object();

        static string PathOf(string file)
        {
            var folder = Environment.GetEnvironmentVariable("MELRERIO_DATA");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".melrerio");
            return Path.Combine(folder, file);
        }

        static JObject Load(string path)
        {
            return File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public static T Get<T>(string file, string key, T defaultValue)
        {
            lock (gate)
            {
                var token = Load(PathOf(file))[key];
                return token == null ? defaultValue : token.ToObject<T>();
            }
        }

        public static void Set(string file, string key, object value)
        {
            lock (gate)
            {
                var path = PathOf(file);
                var store = Load(path);
                if (value == null) store.Remove(key);
                else store[key] = JToken.FromObject(value);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, store.ToString(Formatting.Indented));
            }
        }

        public static bool Remove(string file, string key)
        {
            lock (gate)
            {
                var path = PathOf(file);
                var store = Load(path);
                if (!store.Remove(key)) return false;
                File.WriteAllText(path, store.ToString(Formatting.Indented));
                return true;
            }
        }
    }

    /// <summary>
    /// Values are kept in a JSON file rather than in the platform's own settings store, as
    /// Xamarin.Essentials does.
    /// </summary>
    public static class Preferences
    {
        const string File = "preferences.json";

        public static string Get(string key, string defaultValue) => JsonStore.Get(File, key, defaultValue);
        public static bool Get(string key, bool defaultValue) => JsonStore.Get(File, key, defaultValue);
        public static int Get(string key, int defaultValue) => JsonStore.Get(File, key, defaultValue);
        public static double Get(string key, double defaultValue) => JsonStore.Get(File, key, defaultValue);
        public static void Set(string key, string value) => JsonStore.Set(File, key, value);
        public static void Set(string key, bool value) => JsonStore.Set(File, key, value);
        public static void Set(string key, int value) => JsonStore.Set(File, key, value);
        public static void Set(string key, double value) => JsonStore.Set(File, key, value);
    }

    /// <summary>
    /// Xamarin.Essentials keeps these values encrypted in the platform keychain or keystore, but
    /// this stub writes them as plain JSON text.
    /// </summary>
    public static class SecureStorage
    {
        const string File = "securestorage.json";

        public static Task<string> GetAsync(string key) => Task.FromResult(JsonStore.Get<string>(File, key, null));

        public static Task SetAsync(string key, string value)
        {
            JsonStore.Set(File, key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => JsonStore.Remove(File, key);
    }

    public static class VersionTracking
    {
        static Version AppVersion => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string CurrentVersion => AppVersion.Major + "." + AppVersion.Minor + "." + AppVersion.Build;
        public static string CurrentBuild => AppVersion.Revision.ToString();

        /// <summary>
        /// Xamarin.Essentials also keeps a history of versions and builds and first-launch flags;
        /// this stub only stores the current pair.
        /// </summary>
        public static void Track()
        {
            Preferences.Set("VersionTracking.CurrentVersion", CurrentVersion);
            Preferences.Set("VersionTracking.CurrentBuild", CurrentBuild);
        }
    }
}
