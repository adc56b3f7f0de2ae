/*
 * Starts the app through the phone host against one shared records-server process and turns each
 * test's commands into screen text. Server finds a free loopback port, launches the server DLL
 * named by the ServerDll assembly metadata with that port and a new data folder, and waits until
 * it answers. PhoneSession resets the app's statics, starts a Phone on a storage folder, and
 * checks each command's screen for failure markers and the phone for crashes. Tests run one at a
 * time because the settings, storage state and server are shared.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CaldaNo.Helpers;
using CaldaNo.Host;
using Plugin.Geolocator;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CaldaNo.Tests
{
    /// <summary>The stand-in records server, started once for the test run on a free port.</summary>
    public sealed class Server : IDisposable
    {
        static Server instance;
        readonly Process process;
        public string Url { get; }
        public string DataPath { get; } = Temp("server");

        public static Server Instance => instance ?? (instance = new Server());

        Server()
        {
            // Port 0 lets the system pick a free port, which is read back and released for the
            // server process to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{Dll}\" --port {port} --data \"{DataPath}\"") { RedirectStandardOutput = true, RedirectStandardError = true });
            // Kills the server process when the test process exits.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
            using (var http = new HttpClient())
                for (var i = 0; ; i++)
                {
                    // Polls a project configuration every 200 ms. Once i reaches 150 the filter no
                    // longer matches, so the exception escapes and the constructor fails after
                    // about 30 seconds.
                    try { http.GetStringAsync(Url + "/projects/roadkill/configuration").Wait(); break; }
                    catch (Exception) when (i < 150) { Thread.Sleep(200); }
                }
        }

        static string Dll => typeof(Server).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServerDll").Value;

        /// <summary>
        /// SampleData beside the server DLL is the folder the server serves its project files from.
        /// </summary>
        public static string SampleProject(string name) => Path.Combine(Path.GetDirectoryName(Dll), "SampleData", "projects", name + ".json");

        public string ProjectUrl(string name) => Url + "/projects/" + name + "/configuration";

        public void Dispose()
        {
            try { process.Kill(); } catch (Exception) { }
        }

        public static string Temp(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "caldano-tests", name + "-" + Guid.NewGuid().ToString("N"))).FullName;
    }

    /// <summary>One start of the app through the stand-in phone host, with its own storage folder.</summary>
    public class PhoneSession
    {
        public Phone Phone { get; }
        public Server Server => Server.Instance;
        public string Storage => Path.Combine(Phone.StoragePath, "MobileMapper");
        public string LastScreen { get; private set; }

        public PhoneSession(string storagePath = null)
        {
            // A phone starts each app once; these tests start many in one process, so the app's
            // statics go back to how a fresh start finds them.
            typeof(Storage).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // Fresh settings and a stopped geolocator keep one session's projects and GPS
            // listening out of the next session.
            Configuration.settings = new Models.Settings();
            CrossGeolocator.Current.StopListeningAsync().Wait();
            Phone = new Phone(storagePath ?? Server.Temp("phone"), Server.Url);
            Phone.Start();
            // Waits until the app settles, so LastScreen holds its first page.
            Phone.WaitIdle();
            LastScreen = Phone.Screen();
        }

        public string Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                LastScreen = Phone.Do(command);
                // These markers in the screen text mean a command could not be carried out.
                // Checking after each command fails the test at that step.
                Assert.DoesNotContain("(nothing on screen called", LastScreen);
                Assert.DoesNotContain("(cannot ", LastScreen);
            }
            Assert.Empty(Phone.Crashes);
            return LastScreen;
        }

        /// <summary>
        /// Example: a line "==== Review ====" gives Review. A screen with no such line throws.
        /// </summary>
        public string Title => LastScreen.Split('\n').First(l => l.StartsWith("==== ")).Trim('=', ' ', '\r');

        /// <summary>Adds a project on the first-start page and returns on the main menu.</summary>
        public PhoneSession WithProject(string name, string apikey = "ranger-key-0001")
        {
            // Entries 1 to 3 on the Add Project page are the username, API key and configuration
            // URL. The default key is the one the server's login returns for ranger.
            Do("type 1 ranger", "type 2 " + apikey, "type 3 " + Server.ProjectUrl(name), "tap Save Settings");
            return this;
        }

        /// <summary>
        /// Only .record files directly in the storage folder count as saved records.
        /// </summary>
        public string[] Records => Directory.GetFiles(Storage, "*.record");
    }
}
