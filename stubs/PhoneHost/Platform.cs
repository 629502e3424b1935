// Stands in for the phone platform (no MAUI workload or device here): the UI thread and its dispatcher,
// the do-nothing handlers MAUI needs to attach pages, and the platform services the app reaches through
// MAUI Essentials (Preferences kept in a file, Connectivity switched by the console's offline/online,
// Browser/Launcher/Email printed).
using System.Collections.Concurrent;
using System.Diagnostics.Tracing;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Networking;

namespace PhoneHost;

/// <summary>The single UI thread: a queue that runs posted work, its SynchronizationContext
/// (so awaits in handlers come back to it) and MAUI's dispatcher for it.</summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
    readonly Thread thread;
    int pending;   // posted and not yet finished, plus delayed dispatches not yet posted

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
        thread.Start();
    }

    /// <summary>Called (on the UI thread) with an exception that escaped posted work, e.g. an async void handler.</summary>
    public Action<Exception> Crashed { get; set; }

    public bool IsBusy => Volatile.Read(ref pending) > 0;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state) in queue.GetConsumingEnumerable())
        {
            try { callback(state); }
            catch (Exception ex) { Crashed?.Invoke(ex); }
            finally { Interlocked.Decrement(ref pending); }
        }
    }

    public override void Post(SendOrPostCallback d, object state)
    {
        Interlocked.Increment(ref pending);
        queue.Add((d, state));
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (!IsDispatchRequired) { d(state); return; }
        Run(() => d(state));
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the function on the UI thread and waits for its result (exceptions are rethrown here).</summary>
    public T Run<T>(Func<T> func)
    {
        if (!IsDispatchRequired) return func();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(_ =>
        {
            try { done.SetResult(func()); }
            catch (Exception ex) { done.SetException(ex); }
        }, null);
        return done.Task.GetAwaiter().GetResult();
    }

    public void Run(Action action) => Run(() => { action(); return 0; });

    // IDispatcher
    public bool IsDispatchRequired => Thread.CurrentThread != thread;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // A short delay counts as pending work (the host waits for it); a long one does not.
        bool counted = delay <= TimeSpan.FromSeconds(2);
        if (counted) Interlocked.Increment(ref pending);
        Task.Delay(delay).ContinueWith(_ =>
        {
            Post(s => action(), null);
            if (counted) Interlocked.Decrement(ref pending);
        });
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    // IDispatcherProvider: the UI thread has this dispatcher, other threads none (as on a phone).
    IDispatcher IDispatcherProvider.GetForCurrentThread() => IsDispatchRequired ? null : this;

    sealed class UiTimer : IDispatcherTimer
    {
        readonly UiThread ui;
        Timer timer;
        public UiTimer(UiThread ui) => this.ui = ui;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            timer = new Timer(_ => ui.Post(s =>
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }, null), null, Interval, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}

/// <summary>Counts the HTTP requests in flight (through HttpClient's own events), so the host can wait for the
/// app's server calls to come back before it prints the page. RequestStart is raised on the caller's thread as
/// the call is made and RequestStop once the reply's body is read; the activity source's span is narrower (a new
/// handler starts it on the thread pool, and it ends at the reply's headers), which left the host printing the
/// page while a call was still on its way.</summary>
sealed class HttpWatch : EventListener
{
    int inFlight;

    protected override void OnEventSourceCreated(EventSource source)
    {
        if (source.Name == "System.Net.Http")
            EnableEvents(source, EventLevel.Informational);
    }

    protected override void OnEventWritten(EventWrittenEventArgs e)
    {
        if (e.EventName == "RequestStart") Interlocked.Increment(ref inFlight);
        else if (e.EventName == "RequestStop") Interlocked.Decrement(ref inFlight);
    }

    public bool IsBusy => Volatile.Read(ref inFlight) > 0;
}

/// <summary>Handler for every page: a plain object as its platform view. It completes stack navigation at once
/// and answers focus requests, which is all a page needs to work without a platform.</summary>
sealed class StubViewHandler : ViewHandler<IView, object>
{
    static readonly IPropertyMapper Properties = new PropertyMapper<IView, StubViewHandler>();

    static readonly CommandMapper Commands = new CommandMapper<IView, StubViewHandler>
    {
        [nameof(IStackNavigation.RequestNavigation)] = (handler, view, arg) =>
            ((IStackNavigation)view).NavigationFinished(((NavigationRequest)arg).NavigationStack),
        [nameof(IView.Unfocus)] = (handler, view, arg) => view.IsFocused = false,
        [nameof(IView.Focus)] = (handler, view, arg) =>
        {
            view.IsFocused = true;
            (arg as FocusRequest)?.TrySetResult(true);
        },
    };

    public StubViewHandler() : base(Properties, Commands) { }

    protected override object CreatePlatformView() => new object();
}

/// <summary>Handler for the window and the application: nothing to show, a plain object as the platform element.</summary>
sealed class StubElementHandler : ElementHandler<IElement, object>
{
    public StubElementHandler() : base(new PropertyMapper<IElement, StubElementHandler>(), new CommandMapper<IElement, StubElementHandler>()) { }

    protected override object CreatePlatformElement() => new object();
}

/// <summary>The app's services plus the platform's dialogs, answered by the host (MAUI looks these up by key
/// on the window's services).</summary>
sealed class HostServices : IServiceProvider, IKeyedServiceProvider
{
    readonly IServiceProvider inner;
    readonly Dictionary<string, object> keyed;

    public HostServices(IServiceProvider inner, Dictionary<string, object> keyed)
    {
        this.inner = inner;
        this.keyed = keyed;
    }

    public object GetService(Type serviceType) => inner.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        serviceKey is string key && keyed.TryGetValue(key, out var service) && serviceType.IsInstanceOfType(service)
            ? service
            : (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}");
}

/// <summary>Preferences kept in a JSON file, so a second start is a returning user's.</summary>
sealed class FilePreferences : IPreferences
{
    readonly string path;
    readonly Dictionary<string, string> values;
    readonly object gate = new();

    public FilePreferences(string path)
    {
        this.path = path;
        values = File.Exists(path)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new()
            : new();
    }

    static string Key(string key, string sharedName) => string.IsNullOrEmpty(sharedName) ? key : sharedName + "/" + key;

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (gate) return values.ContainsKey(Key(key, sharedName));
    }

    public void Remove(string key, string sharedName = null)
    {
        lock (gate) { values.Remove(Key(key, sharedName)); Save(); }
    }

    public void Clear(string sharedName = null)
    {
        lock (gate)
        {
            foreach (var key in values.Keys.Where(k => string.IsNullOrEmpty(sharedName) ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
                values.Remove(key);
            Save();
        }
    }

    public void Set<T>(string key, T value, string sharedName = null)
    {
        lock (gate)
        {
            if (value == null) values.Remove(Key(key, sharedName));
            else values[Key(key, sharedName)] = value switch
            {
                DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
                DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
            Save();
        }
    }

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string text;
        lock (gate)
            if (!values.TryGetValue(Key(key, sharedName), out text)) return defaultValue;
        try
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string)) return (T)(object)text;
            if (type == typeof(DateTime)) return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(DateTimeOffset)) return (T)(object)DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (FormatException) { return defaultValue; }
    }

    void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
    }
}

/// <summary>Font sizes for XAML's named sizes (FontSize="Medium"), as a phone's platform answers them.</summary>
sealed class NamedFontSizes : Microsoft.Maui.Controls.Internals.IFontNamedSizeService
{
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10,
        NamedSize.Small => 14,
        NamedSize.Medium => 17,
        NamedSize.Large => 22,
        NamedSize.Body => 16,
        NamedSize.Header => 14,
        NamedSize.Title => 24,
        NamedSize.Subtitle => 16,
        NamedSize.Caption => 12,
        _ => 14,
    };
}

/// <summary>Online until the console's "offline" command, online again after "online"; each switch raises ConnectivityChanged.</summary>
sealed class PhoneConnectivity : IConnectivity
{
    public IEnumerable<ConnectionProfile> ConnectionProfiles => new[] { ConnectionProfile.WiFi };
    public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void Switch(NetworkAccess access)
    {
        NetworkAccess = access;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access, ConnectionProfiles));
    }
}

/// <summary>Browser, Launcher and Email: what the app opens is reported (printed), nothing is opened.</summary>
sealed class Opener : IBrowser, ILauncher, IEmail
{
    readonly Action<string> report;
    public Opener(Action<string> report) => this.report = report;

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) { report("browser " + uri); return Task.FromResult(true); }
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) { report("launcher " + uri); return Task.FromResult(true); }
    public Task<bool> OpenAsync(OpenFileRequest request) { report("launcher file " + request?.File?.FullPath); return Task.FromResult(true); }
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);

    public bool IsComposeSupported => true;

    public Task ComposeAsync(EmailMessage message)
    {
        static string List(List<string> list) => list == null || list.Count == 0 ? null : string.Join(", ", list);
        var parts = new List<string> { "to " + (List(message?.To) ?? "(nobody)") };
        if (List(message?.Cc) is string cc) parts.Add("cc " + cc);
        if (List(message?.Bcc) is string bcc) parts.Add("bcc " + bcc);
        parts.Add("subject \"" + message?.Subject + "\"");
        report("email " + string.Join("; ", parts));
        return Task.CompletedTask;
    }

    /// <summary>Installs the stand-ins behind MAUI Essentials' static APIs (their setters are internal).</summary>
    public static void Install(IPreferences preferences, IConnectivity connectivity, Opener opener, UiThread ui)
    {
        static void Call(Type type, string method, object arg) =>
            type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, new[] { arg });
        Call(typeof(Preferences), "SetDefault", preferences);
        Call(typeof(Connectivity), "SetCurrent", connectivity);
        Call(typeof(Browser), "SetDefault", opener);
        Call(typeof(Launcher), "SetDefault", opener);
        Call(typeof(Email), "SetDefault", opener);
        DependencyService.RegisterSingleton<Microsoft.Maui.Controls.Internals.IFontNamedSizeService>(new NamedFontSizes());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic)
            .Invoke(null, new object[] { (Func<bool>)(() => !ui.IsDispatchRequired), (Action<Action>)(a => ui.Dispatch(a)) });
    }
}
