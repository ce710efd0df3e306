using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Server;

namespace MelreRio.Tests
{
    /// <summary>
    /// A stand-in server on a free loopback port and a data folder; Run starts the app on the
    /// stand-in phone, as the README does, with commands piped in, and gives what it printed.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public static readonly string[] Alice = { "type EmailField alice@example.com", "type PasswordField correct horse", "type TwoFAField 123456", "tap Login" };
        public static readonly string[] Bob = { "type EmailField bob@example.com", "type PasswordField hunter22hunter", "type TwoFAField 654321", "tap Login" };

        public PlatformServer Server { get; private set; } = new PlatformServer(FreePort());
        public readonly string Data = Path.Combine(Path.GetTempPath(), "melrerio-" + Guid.NewGuid().ToString("N"));

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A new server from the data file: the tokens it gave are forgotten.</summary>
        public void RestartServer()
        {
            Server.Dispose();
            Server = new PlatformServer(FreePort());
        }

        public string Run(params string[] commands)
        {
            return Run(commands, null);
        }

        /// <summary>
        /// Runs the first commands, then, once the phone has shown their screens, the action
        /// between, then the other commands.
        /// </summary>
        public string Run(string[] commands, Action between, params string[] then)
        {
            var start = new ProcessStartInfo("dotnet", "Phone.dll " + Server.Url)
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.Environment["MELRERIO_DATA"] = Data;
            using (var phone = Process.Start(start))
            {
                var output = new StringBuilder();
                foreach (var command in commands)
                    phone.StandardInput.WriteLine(command);
                if (between != null)
                {
                    // The phone answers an unknown command once all before it are done.
                    phone.StandardInput.WriteLine("sync");
                    phone.StandardInput.Flush();
                    string line;
                    while ((line = phone.StandardOutput.ReadLine()) != null && !line.StartsWith("unknown command: sync"))
                        output.AppendLine(line);
                    between();
                }
                foreach (var command in then)
                    phone.StandardInput.WriteLine(command);
                phone.StandardInput.Close();
                output.Append(phone.StandardOutput.ReadToEnd());
                phone.WaitForExit();
                return output.ToString();
            }
        }

        /// <summary>The start screen, then the screen after each command.</summary>
        public static string[] Screens(string output)
        {
            return output.Split("\n> ");
        }

        /// <summary>
        /// Stops a strategy of the first account as the platform's own dashboard would.
        /// </summary>
        public void StopOnPlatform(string strategyId)
        {
            using (var http = new HttpClient { BaseAddress = new Uri(Server.Url) })
            {
                var login = http.PostAsync("login", new StringContent("{\"email\":\"alice@example.com\",\"password\":\"correct horse\",\"code\":\"123456\"}", Encoding.UTF8, "application/json")).Result;
                var token = (string)JObject.Parse(login.Content.ReadAsStringAsync().Result)["token"];
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                http.PostAsync("strategies/" + strategyId + "/stop", null).Result.EnsureSuccessStatusCode();
            }
        }

        public string Preference(string key)
        {
            var file = Path.Combine(Data, "preferences.json");
            return File.Exists(file) ? (string)JObject.Parse(File.ReadAllText(file))[key] : null;
        }

        public void Dispose()
        {
            Server.Dispose();
            if (Directory.Exists(Data))
                Directory.Delete(Data, true);
        }
    }
}
