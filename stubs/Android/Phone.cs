// Stand-in for the phone itself: what Android does at start (this is the program's Main), the main thread, the
// device's storage and GPS, and the screen, which is printed on the terminal and driven by commands on standard input.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Android.App;
using Microsoft.Maui.Dispatching;

namespace Android;

public static class Phone
{
    static readonly BlockingCollection<Action> m_queue = new();
    static readonly Thread m_uiThread = Thread.CurrentThread;
    static Microsoft.Maui.MauiAppCompatActivity m_activity = null!;
    static string m_szScreen = "";
    static Location? m_fix;

    // Arguments: [--data FOLDER]; else LOCATIONCONFIRM_DATA; else a folder in the user's local data.
    public static void Main(string[] args)
    {
        string szData = args.Length > 1 && args[0] == "--data" ? args[1]
            : Environment.GetEnvironmentVariable("LOCATIONCONFIRM_DATA") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocationConfirm");
        Directory.CreateDirectory(szData);
        // The phone's storage is the data folder: Preferences, and the isolated store that the older app wrote.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.GetFullPath(szData));
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new PhonePreferences(Path.Combine(szData, "preferences.json"))]);
        typeof(Geolocation).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [new PhoneGps()]);
        DispatcherProvider.SetCurrent(new UiDispatcher());
        SynchronizationContext.SetSynchronizationContext(new UiContext());
        m_queue.Add(Start);
        new Thread(ReadCommands) { IsBackground = true }.Start();
        foreach (Action work in m_queue.GetConsumingEnumerable())
        {
            work();
            Show();
        }
    }

    // Android creates the [Application] class, then the activity that is MainLauncher.
    static void Start()
    {
        Type[] types = Assembly.GetExecutingAssembly().GetTypes();
        Type app = types.First(t => t.IsDefined(typeof(ApplicationAttribute)));
        ((Microsoft.Maui.MauiApplication)Activator.CreateInstance(app, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer)!).OnCreate();
        Type launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        m_activity = (Microsoft.Maui.MauiAppCompatActivity)Activator.CreateInstance(launcher)!;
        m_activity.PerformCreate();
    }

    static void ReadCommands()
    {
        string? szLine;
        while ((szLine = Console.ReadLine()) != null && szLine.Trim() != "quit")
        {
            string[] sz = szLine.Trim().Split(' ', 3);
            if (sz[0] == "wait")
                Thread.Sleep(TimeSpan.FromSeconds(double.Parse(sz[1], CultureInfo.InvariantCulture)));
            else if (sz[0] != "")
                m_queue.Add(() => Run(sz));
        }
        m_queue.Add(() => Environment.Exit(0));
    }

    static Page TopPage => m_activity.Window.Page!.Navigation.NavigationStack[^1];

    static void Run(string[] sz)
    {
        Element? el = sz.Length > 1 ? TopPage.FindByName<Element>(sz[1]) : null;
        switch (sz[0])
        {
            case "tap" when el is Button { IsEnabled: true, IsVisible: true } button:
                button.SendClicked();
                break;
            case "type" when el is Entry entry:
                entry.Text = sz.Length > 2 ? sz[2] : "";
                break;
            case "pick" when el is Picker picker:
                picker.SelectedIndex = int.Parse(sz[2]);
                break;
            case "back":
                m_activity.Window.Page!.SendBackButtonPressed();
                break;
            case "gps" when sz[1] == "off":
                m_fix = null;
                break;
            case "gps":
                string[] szLon = sz[2].Split(' ');
                m_fix = new Location(double.Parse(sz[1], CultureInfo.InvariantCulture), double.Parse(szLon[0], CultureInfo.InvariantCulture)) { IsFromMockProvider = szLon.Length > 1 && szLon[1] == "mock" };
                break;
            case "push":
                string[] szPush = string.Join(' ', sz[1..]).Split(" | ", 2);
                Shiny.Push.FirebaseDelivery.Deliver(szPush[0], szPush.Length > 1 ? szPush[1] : "");
                break;
            default:
                Console.WriteLine("?? not done: " + string.Join(' ', sz));
                break;
        }
    }

    // Prints the top page when it has changed: each visible element that has a name, with its state.
    static void Show()
    {
        StringBuilder sb = new StringBuilder("== " + TopPage.GetType().Name + "\n");
        Describe(TopPage, sb);
        if (sb.ToString() != m_szScreen)
            Console.Write(m_szScreen = sb.ToString());
    }

    static void Describe(IVisualTreeElement el, StringBuilder sb)
    {
        if (el is VisualElement { IsVisible: false })
            return;
        if (el is Element { StyleId: not null } named)
        {
            string szState = named switch
            {
                Label label => label.Text,
                Button button => "[" + button.Text + "]" + (button.IsEnabled ? "" : " disabled"),
                Entry entry => "<" + entry.Text + ">",
                Picker picker => string.Join(" | ", picker.Items.Select((szItem, n) => n + (n == picker.SelectedIndex ? "* " : " ") + szItem)),
                Image image => (image.Source as FileImageSource)?.File,
                Layout layout => typeof(Colors).GetFields().FirstOrDefault(f => Equals(f.GetValue(null), layout.BackgroundColor))?.Name ?? layout.BackgroundColor?.ToArgbHex(),
                _ => ""
            } ?? "";
            sb.Append(named.StyleId + ": " + szState.Replace("\r\n", "\n    ").TrimEnd() + "\n");
        }
        foreach (IVisualTreeElement child in el.GetVisualChildren())
            Describe(child, sb);
    }

    class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => m_queue.Add(() => d(state));
    }

    class UiDispatcher : IDispatcherProvider, IDispatcher
    {
        public bool IsDispatchRequired => Thread.CurrentThread != m_uiThread;

        /// <summary>
        /// This stub returns the one queue dispatcher for any thread. MAUI gives null on a thread
        /// that has no dispatcher.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            m_queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => m_queue.Add(action));
            return true;
        }

        /// <summary>
        /// CreateTimer throws in this stub, whereas MAUI's dispatcher returns a working timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }

    // The device's storage for Preferences: one JSON file of keys and values.
    class PhonePreferences(string szFile) : IPreferences
    {
        readonly Dictionary<string, string> m_values = File.Exists(szFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(szFile))! : new();

        public bool ContainsKey(string key, string? sharedName) => m_values.ContainsKey(key);

        public T Get<T>(string key, T defaultValue, string? sharedName) =>
            m_values.TryGetValue(key, out string? szValue) ? (T)Convert.ChangeType(szValue, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

        public void Set<T>(string key, T value, string? sharedName)
        {
            m_values[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!;
            File.WriteAllText(szFile, JsonSerializer.Serialize(m_values));
        }

        /// <summary>
        /// Remove and Clear throw in this stub, whereas MAUI's Preferences delete the one key or
        /// all keys.
        /// </summary>
        public void Remove(string key, string? sharedName) => throw new NotSupportedException();
        public void Clear(string? sharedName) => throw new NotSupportedException();
    }

    // The GPS: it answers the fix that the gps command set, taken now (in UTC, as Android gives it), or fails as a
    // phone with location off does.
    class PhoneGps : IGeolocation
    {
        public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) =>
            m_fix == null ? throw new FeatureNotEnabledException("Location services are not enabled on the device.")
                : Task.FromResult<Location?>(new Location(m_fix.Latitude, m_fix.Longitude, DateTimeOffset.UtcNow) { IsFromMockProvider = m_fix.IsFromMockProvider });

        /// <summary>
        /// GetLastKnownLocationAsync throws in this stub, whereas MAUI returns the cached fix or
        /// null.
        /// </summary>
        public Task<Location?> GetLastKnownLocationAsync() => throw new NotSupportedException();
        public bool IsListeningForeground => false;
        public bool IsEnabled => m_fix != null;
        public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }
        /// <summary>
        /// Foreground listening is not available in this stub: starting it throws and
        /// LocationChanged never fires. MAUI reports location updates through that event.
        /// </summary>
        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => throw new NotSupportedException();
        public void StopListeningForeground() { }
    }
}
