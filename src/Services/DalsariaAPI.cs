/*
 * Talks to the platform over JSON and HTTP. request builds and sends each call, adding the bearer
 * token once one is held, and failed and call sort the answers. The public methods store results
 * in the shared fields (acc, currentStrategy, currentPortfolio) or on the strategy passed in, then
 * announce them through send, so subscribers run on the main thread. Login and registration use
 * request directly because their refusals need their own messages; other calls go through call or
 * fetch. Most public methods are async void, so callers learn of results only through the
 * messages.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using MelreRio.Models;
using MelreRio.Pages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MelreRio.Services
{
    /// <summary>
    /// The platform's JSON-over-HTTP client. Results are kept here and told to the pages through
    /// MessagingCenter messages, sent on the main thread with this client as sender.
    /// </summary>
    public class DalsariaAPI
    {
        /// <summary>
        /// The single shared client; page models and view models reach its fields through it.
        /// </summary>
        public static DalsariaAPI Instance { get; } = new DalsariaAPI();

        /// <summary>The platform's API root, ending in a slash.</summary>
        public string BaseAddress { get; set; } = "https://platform.botsuite.example/api/";

        public Account acc;
        public Strategy currentStrategy;
        public Portfolio currentPortfolio;
        public bool forceRefresh;

        readonly HttpClient http = new HttpClient();
        /// <summary>
        /// The bearer token is set by a login or read from SecureStorage by TryAutoLogin, and
        /// cleared by logout. While it is null, requests carry no Authorization header.
        /// </summary>
        string token;

        /// <summary>
        /// getStratInfo uses these settings to lay details over an existing strategy. Collections
        /// in the JSON replace the old ones instead of being appended to, and null values leave the
        /// current field unchanged.
        /// </summary>
        static readonly JsonSerializerSettings merge = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            NullValueHandling = NullValueHandling.Ignore
        };

        void send(string message)
        {
            // Posting keeps subscribers on the UI thread even when the awaited HTTP call resumed
            // on another thread.
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, message));
        }

        /// <summary>
        /// Gives null when the server could not be reached.
        /// </summary>
        async Task<HttpResponseMessage> request(HttpMethod method, string path, object body = null)
        {
            var message = new HttpRequestMessage(method, BaseAddress + path);
            if (token != null)
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                message.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            try
            {
                // Any exception from sending, such as a network failure, becomes null, which
                // failed then reports as "Error".
                return await http.SendAsync(message);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Tells the pages "Error" when the server gave no answer or failed.
        /// </summary>
        bool failed(HttpResponseMessage response)
        {
            // Only a missing response or a 5xx status counts as failed; 4xx answers go back to the
            // caller to sort out. For example, a 401 gives false, while a 503 sends "Error" and
            // gives true.
            if (response != null && (int)response.StatusCode < 500)
                return false;
            send("Error");
            return true;
        }

        /// <summary>
        /// Reads the answer of an authenticated call. A failure, a refused token ("BadToken" then
        /// "LoginFailed") or any other refusal (the given message) gives null.
        /// </summary>
        async Task<JToken> call(HttpMethod method, string path, object body = null, string refusal = null)
        {
            var response = await request(method, path, body);
            if (failed(response))
                return null;
            // A 401 means the token is refused. BadToken goes out first, then LoginFailed.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                send("BadToken");
                send("LoginFailed");
                return null;
            }
            if (!response.IsSuccessStatusCode)
            {
                if (refusal != null)
                    send(refusal);
                return null;
            }
            // A success body that is not valid JSON makes JToken.Parse throw into the awaiting
            // method.
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        internal async Task<T> fetch<T>(string path, string refusal = null) where T : class
        {
            // A null from call, whether a failure or a refusal, passes through as null without
            // conversion.
            return (await call(HttpMethod.Get, path, null, refusal))?.ToObject<T>();
        }

        public async void authLogin(string email, string password, string twoFa)
        {
            // The 2FA code is posted as "code". A server error gives "Error", and any other
            // non-success status gives "LoginFailed".
            var response = await request(HttpMethod.Post, "login", new { email, password, code = twoFa });
            if (failed(response))
                return;
            if (!response.IsSuccessStatusCode)
            {
                send("LoginFailed");
                return;
            }
            // The token is stored before the session starts, so TryAutoLogin can reuse it on a
            // later launch.
            token = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["token"];
            await SecureStorage.SetAsync("token", token);
            await SecureStorage.SetAsync("email", email);
            await startSession();
        }

        /// <summary>
        /// Signs in again with the token kept by an earlier login.
        /// </summary>
        public async void TryAutoLogin()
        {
            // When no token is stored this gives null, and the "me" call goes out without an
            // Authorization header.
            token = await SecureStorage.GetAsync("token");
            await startSession();
        }

        async Task startSession()
        {
            // A session starts only if the account loads. On null nothing more is sent here, since
            // call has already sent its own message.
            acc = await fetch<Account>("me");
            if (acc == null)
                return;
            // Login and User go out before the wallet is requested, so the wallet arrives later as
            // a separate "gotWallet".
            send("Login");
            send("User");
            getWallet(false);
        }

        public async void register(string username, string email, string password)
        {
            var response = await request(HttpMethod.Post, "register", new { username, email, password });
            if (failed(response))
                return;
            if (response.IsSuccessStatusCode)
            {
                send("Register");
            }
            else
            {
                // On a refusal, the body's "error" string is sent as the message argument, so
                // subscribers must listen with a string parameter.
                var error = (string)JObject.Parse(await response.Content.ReadAsStringAsync())["error"];
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this, "RegistrationFailed", error));
            }
        }

        /// <summary>
        /// Forgets the token and the session's data. After a refused login the server has nothing
        /// to forget; otherwise it is told first.
        /// </summary>
        public async void logout(bool loginRefused)
        {
            // The server is told only when a token is held and the login was not refused; its
            // answer is not checked.
            if (!loginRefused && token != null)
                await request(HttpMethod.Post, "logout");
            token = null;
            acc = null;
            currentStrategy = null;
            currentPortfolio = null;
            // Only the token is removed; the stored email remains.
            SecureStorage.Remove("token");
            send("Logout");
        }

        public async Task showActivityIndicator()
        {
            // The popup is pushed only when none is showing, so repeated calls do not stack
            // indicators; removeActivityIndicator pops whatever popup is on top.
            if (PopupNavigation.Instance.PopupStack.Count == 0)
                await PopupNavigation.Instance.PushAsync(new PopUp());
        }

        public async Task removeActivityIndicator()
        {
            if (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync();
        }

        public async void getWallet(bool withIndicator)
        {
            if (withIndicator)
                await showActivityIndicator();
            var portfolio = await fetch<Portfolio>("wallet");
            // The indicator is removed before the null check, so a failed fetch does not leave it
            // showing.
            if (withIndicator)
                await removeActivityIndicator();
            if (portfolio == null)
                return;
            currentPortfolio = portfolio;
            send("gotWallet");
        }

        public Task<List<Strategy>> getStrategies(bool running)
        {
            return fetch<List<Strategy>>("strategies?running=" + (running ? "true" : "false"));
        }

        public async void getProfits(IEnumerable<Strategy> strategies)
        {
            var profits = await call(HttpMethod.Get, "strategies/profits");
            if (profits == null)
                return;
            foreach (var strategy in strategies)
            {
                // The answer is read as an object keyed by strategy id. An id it lacks gives null
                // and leaves that strategy's Performance unchanged.
                if (profits[strategy.Id] != null)
                    strategy.Performance = (double)profits[strategy.Id];
            }
            // gotProfits is sent even when no strategy matched.
            send("gotProfits");
        }

        /// <summary>
        /// Fills the strategy with its details (orders, KRL, daily cost, chart bounds, and a past
        /// run's analysis) and makes it the current one.
        /// </summary>
        public async void getStratInfo(Strategy strat, bool running)
        {
            var details = await call(HttpMethod.Get, "strategies/" + strat.Id, null, "DataError");
            if (details == null)
                return;
            // The details go back to text because PopulateObject takes a string. Their fields
            // overwrite those of strat in place, so the same object already in the page's list
            // gains the details.
            JsonConvert.PopulateObject(details.ToString(), strat, merge);
            currentStrategy = strat;
            send("GotInfos");
        }

        public async void getRunningStratAnalysis(Strategy strat)
        {
            var analysis = await fetch<Analysis>("strategies/" + strat.Id + "/analysis", "DataError");
            if (analysis == null)
                return;
            strat.analysis = analysis;
            send("GotAnalysis");
        }

        public async void getStratLogs(Strategy strat)
        {
            var logs = await fetch<List<string>>("strategies/" + strat.Id + "/logs", "DataError");
            if (logs == null)
                return;
            strat.logs = logs;
            send("GotLogs");
        }

        public async void stopStrategy(Strategy strat)
        {
            if (await call(HttpMethod.Post, "strategies/" + strat.Id + "/stop", null, "DataError") != null)
                send("StoppedStrategy");
        }

        public async void refillCurrentStrategy(double amount)
        {
            // This needs currentStrategy and acc to be set. The strategy is captured before the
            // await, so the reply updates the strategy the refill was sent for even if
            // currentStrategy changes meanwhile.
            var strat = currentStrategy;
            var result = await call(HttpMethod.Post, "strategies/" + strat.Id + "/refill", new { amount }, "RefuelError");
            if (result == null)
                return;
            // The reply holds the strategy's new KRL and the account's new total; User goes out so
            // pages showing the balance refresh.
            strat.KRLs = (double)result["krl"];
            acc.KRLtotal = (double)result["krlTotal"];
            send("RefuelDone");
            send("User");
        }

        /// <summary>
        /// Registers the device's push token; the server answers the device id to keep.
        /// </summary>
        public async void SendAndroidToken(string deviceToken, string deviceId)
        {
            // The token-refresh handler passes the stored device id, or an empty string, and the
            // id the server answers replaces it.
            var result = await call(HttpMethod.Post, "devices", new { token = deviceToken, deviceId });
            if (result != null)
                Preferences.Set("device_id", (string)result["deviceId"]);
        }

        public async void RemoveFromNotifs(string deviceId)
        {
            // On success the stored id is emptied, which is also the default the token handler
            // reads.
            if (await call(HttpMethod.Delete, "devices/" + deviceId) != null)
                Preferences.Set("device_id", "");
        }
    }
}
