// Stand-in for the strategy-trading platform's API (not served anywhere): JSON over HTTP on loopback, state in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public class PlatformServer : IDisposable
    {
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

        readonly object gate = new object();
        readonly WebApplication app;
        readonly PlatformData data;
        readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        readonly Dictionary<string, string> devices = new Dictionary<string, string>();

        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/";

        public PlatformServer(int port, string dataFile = null)
        {
            Port = port;
            dataFile ??= Path.Combine(AppContext.BaseDirectory, "data.json");
            data = JsonSerializer.Deserialize<PlatformData>(File.ReadAllText(dataFile), Json);
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            app = builder.Build();
            app.Run(Serve);
            app.StartAsync().GetAwaiter().GetResult();
        }

        // ---- Read-only views for tests ----
        public IReadOnlyDictionary<string, string> Devices { get { lock (gate) return new Dictionary<string, string>(devices); } }
        public double Krl(string email) { lock (gate) return Find(email).KrlTotal; }

        Account Find(string email) =>
            data.Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        async Task Serve(HttpContext ctx)
        {
            var req = ctx.Request;
            string text = await new StreamReader(req.Body).ReadToEndAsync();
            int status; byte[] bytes;
            lock (gate)
            {
                (status, var body) = Handle(req.Method, req.Path.Value ?? "", req.Query["running"].ToString(), req.Headers.Authorization.ToString(), text);
                bytes = JsonSerializer.SerializeToUtf8Bytes(body, Json);
            }
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength = bytes.Length;
            await ctx.Response.Body.WriteAsync(bytes);
        }

        /// <summary>No console lifetime: the host neither catches signals nor prints anything.</summary>
        class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        static (int, object) Error(int status, string message) => (status, new { error = message });
        static readonly object Empty = new { };

        (int, object) Handle(string method, string path, string running, string auth, string text)
        {
            var parts = path.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            var route = string.Join("/", parts);
            Dictionary<string, JsonElement> input;
            try { input = text.Trim().Length == 0 ? new Dictionary<string, JsonElement>() : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text, Json); }
            catch (JsonException) { return Error(400, "Invalid parameters"); }
            input ??= new Dictionary<string, JsonElement>();
            string Str(string key) => input.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

            if (method == "POST" && route == "login")
            {
                var acc = Find(Str("email"));
                if (acc == null || acc.Password != Str("password") || acc.Code != Str("code")) return Error(403, "Invalid credentials");
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = acc;
                return (200, new { token });
            }
            if (method == "POST" && route == "register")
            {
                string username = Str("username"), email = Str("email"), password = Str("password");
                if (username.Trim().Length < 4 || !email.Contains('@') || password.Length < 8) return Error(400, "Invalid parameters");
                if (Find(email) != null) return Error(400, "Email already taken");
                if (data.Accounts.Any(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase))) return Error(400, "Username already taken");
                var rates = data.Accounts.Select(a => a.Wallet.Rates).FirstOrDefault(r => r.Count > 0) ?? new Dictionary<string, Dictionary<string, double>>();
                data.Accounts.Add(new Account
                {
                    Email = email, Password = password, Code = "000000", Username = username, KrlTotal = 0,
                    AvatarURL = "https://platform.botsuite.example/avatars/default.png",
                    RefLink = "https://platform.botsuite.example/r/" + Uri.EscapeDataString(username),
                    Wallet = new Wallet { Rates = rates.ToDictionary(r => r.Key, r => new Dictionary<string, double>(r.Value)) }
                });
                return (200, new { message = "Welcome " + username + ", your account has been created" });
            }
            if (route == "devices" && method == "POST")
            {
                var id = Str("deviceId");
                if (id.Length == 0 || !devices.ContainsKey(id)) id = Guid.NewGuid().ToString("N");
                devices[id] = Str("token");
                return (200, new { deviceId = id });
            }
            if (parts.Length == 2 && parts[0] == "devices" && method == "DELETE")
                return devices.Remove(parts[1]) ? (200, Empty) : Error(404, "Unknown device");

            var key = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : "";
            if (!tokens.TryGetValue(key, out var me)) return Error(401, "Invalid token");

            if (method == "POST" && route == "logout") { tokens.Remove(key); return (200, Empty); }
            if (method == "GET" && route == "me")
                return (200, new { username = me.Username, email = me.Email, avatarURL = me.AvatarURL, krlTotal = me.KrlTotal, refLink = me.RefLink });
            if (method == "GET" && route == "wallet") return (200, me.Wallet);
            if (method == "GET" && route == "strategies")
            {
                bool wantRunning = !string.Equals(running, "false", StringComparison.OrdinalIgnoreCase);
                return (200, me.Strategies.Where(s => s.IsRunning == wantRunning).Select(s => s.View(false)).ToList());
            }
            if (method == "GET" && route == "strategies/profits")
                return (200, me.Strategies.Where(s => s.IsRunning).ToDictionary(s => s.Id, s => s.Profit()));
            if (parts.Length < 2 || parts.Length > 3 || parts[0] != "strategies") return Error(404, "Not found");

            var strat = me.Strategies.FirstOrDefault(s => s.Id == parts[1]);
            if (strat == null) return Error(404, "Unknown strategy");
            var action = parts.Length == 3 ? parts[2] : "";
            switch (method + " " + action)
            {
                case "GET ": return (200, strat.View(true));
                case "GET chart": return (200, strat.Chart ?? new List<ChartPoint>());
                case "GET analysis": return (200, strat.Analysis);
                case "GET logs": return (200, strat.Logs ?? new List<string>());
                case "POST stop":
                    if (strat.IsRunning)
                    {
                        var now = DateTime.UtcNow;
                        strat.EndDate = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
                        strat.Status = "stopped";
                        strat.Performance = strat.Profit();
                        me.KrlTotal += strat.Krl;
                        strat.Krl = 0;
                    }
                    return (200, Empty);
                case "POST refill":
                    double amount = 0;
                    if (!input.TryGetValue("amount", out var a) || !(a.ValueKind == JsonValueKind.Number ? a.TryGetDouble(out amount)
                        : double.TryParse(Str("amount"), NumberStyles.Float, CultureInfo.InvariantCulture, out amount)) || amount <= 0)
                        return Error(400, "Invalid parameters");
                    if (amount > me.KrlTotal) return Error(400, "Not enough KRL");
                    me.KrlTotal -= amount;
                    strat.Krl += amount;
                    return (200, new { krl = strat.Krl, krlTotal = me.KrlTotal });
            }
            return Error(404, "Not found");
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            using var server = new PlatformServer(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine($"Listening on {server.Url}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
