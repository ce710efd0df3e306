// Stand-in for Plugin.PushNotification (not served on NuGet): the first registration hands out a random token through OnTokenRefresh.
using System;
using System.Threading.Tasks;

namespace Plugin.PushNotification
{
    public delegate void PushNotificationTokenEventHandler(object source, PushNotificationTokenEventArgs e);

    public class PushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; set; }
    }

    public interface IPushNotification
    {
        event PushNotificationTokenEventHandler OnTokenRefresh;
        string Token { get; }
        Task RegisterForPushNotifications();
    }

    public static class CrossPushNotification
    {
        public static IPushNotification Current { get; } = new PushService();

        class PushService : IPushNotification
        {
            readonly object gate = new object();

            public event PushNotificationTokenEventHandler OnTokenRefresh;
            public string Token { get; private set; } = "";

            public async Task RegisterForPushNotifications()
            {
                string token;
                lock (gate)
                {
                    if (Token.Length > 0)
                        return;
                    // The token is a random GUID made here, whereas the real plugin gets its token
                    // from the platform push service; only the first call raises OnTokenRefresh.
                    Token = token = Guid.NewGuid().ToString("N");
                }
                await Task.Yield();
                OnTokenRefresh?.Invoke(this, new PushNotificationTokenEventArgs { Token = token });
            }
        }
    }
}
