// Stand-in phone host: does what Android and MainActivity do for the shared app (a headless
// Xamarin.Forms platform, the app's platform services, GPS, camera and scanner fed by commands),
// shows the page on top as text and takes typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CaldaNo.Helpers;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace CaldaNo.Host
{
    public class Phone
    {
        public string StoragePath { get; }
        public App App { get; private set; }
        public UiThread Ui { get; } = new UiThread();
        public List<string> Crashes { get; } = new List<string>();
        public bool HasQuit { get; private set; }

        readonly StringBuilder log = new StringBuilder();
        AlertArguments alert;
        Page shown;
        List<(string name, Action act, object target)> controls = new List<(string, Action, object)>();

        public Phone(string storagePath, string serverUrl)
        {
            StoragePath = Directory.CreateDirectory(storagePath).FullName;
            if (!string.IsNullOrEmpty(serverUrl)) Configuration.baseURL = serverUrl.TrimEnd('/');
            Ui.OnCrash = e => { Crashes.Add(e.ToString()); Log("[crash] " + e.GetBaseException().Message); };
        }

        /// <summary>What MainActivity.OnCreate and the activity's start do.</summary>
        public void Start()
        {
            Ui.Invoke(() =>
            {
                App.ScreenWidth = 720;
                App.ScreenHeight = 1280;
                App.ScaleFactor = 2;
                App.ActualWidth = App.ScreenWidth;
                Device.PlatformServices = new PlatformServices(this);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IPlatformTools>(new HostPlatformTools(this));
                DependencyService.RegisterSingleton<IAudioManager>(new HostAudioManager(this));
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => alert = args);

                App = new App();
                App.ModalPushed += (s, e) => ShowTop();
                App.ModalPopped += (s, e) => ShowTop();
                var nav = (NavigationPage)App.MainPage;
                nav.Pushed += (s, e) => ShowTop();
                nav.Popped += (s, e) => ShowTop();
                nav.PoppedToRoot += (s, e) => ShowTop();
                nav.IsPlatformEnabled = true;
                App.SendStart();
                nav.SendAppearing();
                ShowTop();
            });
        }

        public void Log(string line) { lock (log) log.AppendLine(line); }

        public void Quit() { HasQuit = true; Log("[app quit]"); }

        public Page TopPage => App.MainPage.Navigation.ModalStack.LastOrDefault() ?? ((NavigationPage)App.MainPage).CurrentPage;

        /// <summary>Sends appearing and disappearing when the page on top changes, as a platform does.</summary>
        void ShowTop()
        {
            var top = TopPage;
            if (top == shown) return;
            var old = shown;
            shown = top;
            old?.SendDisappearing();
            top.IsPlatformEnabled = true;
            top.SendAppearing();
        }

        /// <summary>Waits until the app has nothing left to do but wait for the user.</summary>
        public void WaitIdle()
        {
            var until = DateTime.UtcNow.AddSeconds(60);
            var quiet = 0;
            while (quiet < 3 && DateTime.UtcNow < until)
            {
                Thread.Sleep(30);
                quiet = Ui.IsIdle(alert != null) ? quiet + 1 : 0;
            }
        }

        /// <summary>Runs one typed command and returns the screen after it.</summary>
        public string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var verb = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (verb)
                {
                    case "": case "show": break;
                    case "tap": Ui.Invoke(() => (Find(rest).act ?? throw new ArgumentException("nothing to tap there"))()); break;
                    case "type": case "pick":
                        var (target, value) = SplitTarget(rest);
                        Ui.Invoke(() => Set(Find(target), verb, value));
                        break;
                    case "toggle": Ui.Invoke(() => Set(Find(rest), verb, null)); break;
                    case "back": Ui.Invoke(Back); break;
                    case "gps":
                        var n = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(double.Parse).ToArray();
                        Ui.Invoke(() => ((GeolocatorStandIn)CrossGeolocator.Current).ReportPosition(new Position { Latitude = n[0], Longitude = n[1], Altitude = n[2], Accuracy = n[3] }));
                        Log("[gps] fix " + rest);
                        break;
                    case "photo":
                        CrossMedia.Current.NextImage = Path.GetFullPath(rest);
                        Log("[camera] next image " + rest);
                        break;
                    case "scan":
                        Ui.Invoke(() =>
                        {
                            if (TopPage is ZXingScannerPage scanner) scanner.Scan(rest);
                            else Log("(no scanner is open)");
                        });
                        break;
                    case "sleep": Ui.Invoke(() => App.SendSleep()); break;
                    case "resume": Ui.Invoke(() => App.SendResume()); break;
                    case "quit": Quit(); break;
                    default: Log("(unknown command: " + verb + ")"); break;
                }
            }
            catch (Exception e)
            {
                Log("(" + (e is AggregateException ? e.InnerException.Message : e.Message) + ")");
            }
            WaitIdle();
            return Screen();
        }

        static (string target, string value) SplitTarget(string rest)
        {
            if (rest.StartsWith("\""))
            {
                var end = rest.IndexOf('"', 1);
                return (rest.Substring(1, end - 1), rest.Substring(end + 1).Trim());
            }
            var parts = rest.Split(new[] { ' ' }, 2);
            return (parts[0], parts.Length > 1 ? parts[1] : "");
        }

        (string name, Action act, object target) Find(string target)
        {
            target = target.Trim('"');
            if (int.TryParse(target, out var i) && i >= 1 && i <= controls.Count) return controls[i - 1];
            var found = controls.FirstOrDefault(c => string.Equals(c.name, target, StringComparison.OrdinalIgnoreCase));
            if (found.act == null) found = controls.FirstOrDefault(c => c.name != null && c.name.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
            if (found.act == null) throw new ArgumentException("nothing on screen called " + target);
            return found;
        }

        void Set((string name, Action act, object target) control, string verb, string value)
        {
            switch (control.target)
            {
                case Entry entry when verb == "type": entry.Text = value; break;
                case Editor editor when verb == "type": editor.Text = value; break;
                case Picker picker when verb == "pick":
                    var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(o => string.Equals(o, value, StringComparison.OrdinalIgnoreCase)));
                    if (index < 0) throw new ArgumentException("no option " + value);
                    picker.SelectedIndex = index;
                    break;
                case Switch sw when verb == "toggle": sw.IsToggled = !sw.IsToggled; break;
                default: throw new ArgumentException("cannot " + verb + " that");
            }
        }

        /// <summary>The hardware back button, as FormsApplicationActivity passes it on.</summary>
        void Back()
        {
            var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                // When a modal page does not handle back, it is popped without animation logic
                // beyond PopModalAsync. When the first page does not handle it, this stub only
                // logs a line. On Android, the unhandled back press reaches the activity, which
                // leaves the app.
                if (!modal.SendBackButtonPressed()) App.MainPage.Navigation.PopModalAsync();
            }
            else if (!App.MainPage.SendBackButtonPressed())
            {
                Log("(back on the first page: the app goes to the background)");
            }
        }

        // ---- the screen as text ----

        public string Screen()
        {
            var sb = new StringBuilder();
            lock (log) { sb.Append(log); log.Clear(); }
            Ui.Invoke(() =>
            {
                controls = new List<(string, Action, object)>();
                var page = TopPage;
                sb.AppendLine("==== " + (page.Title ?? page.GetType().Name) + " ====");
                Walk(sb, page is ContentPage cp ? cp.Content : null, "", false);
                if (alert != null)
                {
                    var a = alert;
                    sb.AppendLine("---- alert: " + a.Title + " ----");
                    sb.AppendLine(a.Message);
                    if (a.Accept != null) Control(sb, "", "[" + a.Accept + "]", a.Accept, () => Answer(a, true));
                    if (a.Cancel != null) Control(sb, "", "[" + a.Cancel + "]", a.Cancel, () => Answer(a, false));
                }
            });
            if (HasQuit) sb.AppendLine("(the app has quit)");
            return sb.ToString();
        }

        void Answer(AlertArguments a, bool result)
        {
            alert = null;
            a.SetResult(result);
        }

        void Control(StringBuilder sb, string indent, string text, string name, Action act, object target = null)
        {
            controls.Add((name, act, target));
            sb.AppendLine(indent + "(" + controls.Count + ") " + text);
        }

        void Walk(StringBuilder sb, Element e, string indent, bool inRow)
        {
            if (e == null || (e is VisualElement v && !v.IsVisible)) return;
            var off = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            switch (e)
            {
                case Label label:
                    if (!inRow && !string.IsNullOrEmpty(LabelText(label))) sb.AppendLine(indent + LabelText(label));
                    break;
                case Entry entry:
                    Control(sb, indent, "[entry] " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text) + off, null, null, entry);
                    break;
                case Editor editor:
                    Control(sb, indent, "[editor] " + editor.Text + off, null, null, editor);
                    break;
                case Switch sw:
                    Control(sb, indent, "[switch " + (sw.IsToggled ? "on" : "off") + "]" + off, null, () => sw.IsToggled = !sw.IsToggled, sw);
                    break;
                case Picker picker:
                    Control(sb, indent, "[picker] " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "(none)") + "  options: " + string.Join(" | ", picker.Items) + off, null, null, picker);
                    break;
                case Button button:
                    var name = !string.IsNullOrEmpty(button.Text) ? button.Text : FileName(button.ImageSource);
                    Control(sb, indent, "[" + name + "]" + off, name, () =>
                    {
                        if (button.IsEnabled) ((IButtonController)button).SendClicked();
                        else Log("(" + name + " is disabled)");
                    });
                    break;
                case Image image:
                    sb.AppendLine(indent + "[image " + FileName(image.Source) + "]");
                    break;
                case ListView list:
                    Walk(sb, list.HeaderElement, indent, inRow);
                    for (var i = 0; i < list.TemplatedItems.Count; i++)
                    {
                        var cell = list.TemplatedItems[i];
                        var index = i;
                        var text = CellText(cell);
                        Control(sb, indent, "row: " + text, text, () => list.NotifyRowTapped(index, cell));
                        if (cell is ViewCell vc) Walk(sb, vc.View, indent + "    ", true);
                        foreach (var item in cell.ContextActions)
                            Control(sb, indent + "    ", "[action " + item.Text + "]", item.Text, () => ((IMenuItemController)item).Activate());
                    }
                    Walk(sb, list.FooterElement, indent, inRow);
                    break;
                case ScrollView scroll: Walk(sb, scroll.Content, indent, inRow); break;
                case ContentView content: Walk(sb, content.Content, indent, inRow); break;
                case Layout<View> layout:
                    foreach (var child in layout.Children) Walk(sb, child, indent, inRow);
                    break;
            }
        }

        static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string CellText(Cell cell)
        {
            if (cell is TextCell tc) return tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " | " + tc.Detail);
            if (cell is ViewCell vc) return string.Join(" | ", Labels(vc.View).Where(t => !string.IsNullOrEmpty(t)));
            return cell.ToString();
        }

        static IEnumerable<string> Labels(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            if (e is Label l) yield return LabelText(l);
            if (e is Layout<View> layout)
                foreach (var c in layout.Children)
                    foreach (var t in Labels(c)) yield return t;
        }

        static string FileName(ImageSource source) =>
            source is FileImageSource f ? Path.GetFileName(f.File) : source == null ? "" : "image";

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>The headless Xamarin.Forms platform, running on the phone's UI thread.</summary>
        class PlatformServices : IPlatformServices
        {
            readonly Phone phone;
            public PlatformServices(Phone phone) { this.phone = phone; }

            public bool IsInvokeRequired => !phone.Ui.IsCurrent;
            /// <summary>
            /// RuntimePlatform is always Device.Android in this stub, and RequestedTheme is always
            /// Light. On Xamarin.Forms Android, the theme follows the device's dark or light
            /// setting.
            /// </summary>
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => phone.Ui.Post(_ => action(), null);
            /// <summary>
            /// The ticker made here has empty EnableTimer and DisableTimer methods, so nothing ever
            /// sends ticks. On Android, Xamarin.Forms drives the ticker from the display's frames,
            /// which is what steps animations.
            /// </summary>
            public Ticker CreateTicker() => new NoTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            /// <summary>
            /// Every NamedSize gives 14 in this stub. On Android, Micro, Small, Medium, Large and
            /// the rest map to different font sizes. Colors named by string all give Color.Default
            /// here, where Android looks up its own palette.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => await new HttpClient().GetStreamAsync(uri, cancellationToken);
            /// <summary>
            /// This stub throws NotSupportedException when asked for isolated storage, where
            /// Xamarin.Forms Android hands back an isolated store for the app.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            /// <summary>
            /// This stub only logs the URI. Device.OpenUri on Android passes it to the system to
            /// open in another app.
            /// </summary>
            public void OpenUriAction(Uri uri) => phone.Log("[open] " + uri);
            public void QuitApplication() => phone.Quit();
            /// <summary>
            /// Every view measures as 100 by 20 in this stub, whatever its content and constraints.
            /// Android measures the native control, so layout sizes here do not match a device.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => phone.Ui.Post(__ =>
                {
                    if (!callback()) timer.Dispose();
                    else timer.Change(interval, Timeout.InfiniteTimeSpan);
                }, null), null, interval, Timeout.InfiniteTimeSpan);
            }
        }

        class NoTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }
}
