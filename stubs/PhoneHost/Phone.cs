// Stands in for the phone platform: starts the app as a platform does (MauiProgram.CreateMauiApp(), the window
// the app creates, handlers on every page), answers its dialogs, and drives the current page with the moves a
// user makes (tap, type, pick, date, toggle, row, answer, back) or the network does (offline, online), printing
// the page as text after each one.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace PhoneHost;

public sealed class Phone
{
    readonly UiThread ui = new();
    readonly HttpWatch http = new();
    readonly PhoneConnectivity connectivity = new();
    readonly List<string> events = new();
    readonly object eventsGate = new();
    FilePreferences preferences;
    MauiContext context;
    Application app;
    string nextAnswer;

    static int started;

    Phone() { }

    /// <summary>Command timeout: how long a command may keep the app busy before the page is printed anyway.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    /// <summary>How long the app must stay idle (no UI work, HTTP call or pool work waiting) to count as settled.</summary>
    public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(100);

    public string PreferencesFile { get; private set; }

    /// <summary>The application's one window.</summary>
    public Window Window { get; private set; }

    /// <summary>The page the user sees: the top of the window's modal stack, navigation stack or shell section.</summary>
    public Page CurrentPage => ui.Run(() => Visible(Window?.Page));

    /// <summary>The current page as text (what the console prints after each step), without pending events.</summary>
    public string Screen => ui.Run(() => ScreenText.Render(Visible(Window?.Page)));

    /// <summary>Starts the app. serverUrl (if not null) is saved as the "ServerAddress" preference first;
    /// prefsFile is where preferences are kept (default: a file in the user's application data folder).</summary>
    public static Phone Start(string serverUrl = null, string prefsFile = null)
    {
        // MAUI's Application.Current and the Essentials defaults are static: one app per process.
        if (Interlocked.Exchange(ref started, 1) == 1)
            throw new InvalidOperationException("The app is already started in this process; use Restart().");
        var phone = new Phone();
        phone.PreferencesFile = prefsFile ?? DefaultPreferencesFile;
        phone.ui.Crashed = ex => phone.Report("crash " + ex.GetType().Name + ": " + ex.Message + Where(ex));
        phone.ui.Run(() => phone.Boot(serverUrl));
        phone.WaitIdle();
        return phone;
    }

    public static string DefaultPreferencesFile =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
            "galbedex-phone", "preferences.json");

    void Boot(string serverUrl)
    {
        preferences = new FilePreferences(PreferencesFile);
        Opener.Install(preferences, connectivity, new Opener(Report), ui);
        if (serverUrl != null)
            preferences.Set("ServerAddress", serverUrl);
        DispatcherProvider.SetCurrent(ui);
        Launch();
    }

    /// <summary>What a phone does to start the app: build it, create its window, give the window and its
    /// pages handlers, and tell the window it is created and active (App.OnStart runs).</summary>
    void Launch()
    {
        var mauiApp = galbedex.MauiProgram.CreateMauiApp();
        context = new MauiContext(new HostServices(mauiApp.Services, new Dictionary<string, object>
        {
            ["Microsoft.Maui.Controls.DisplayAlert"] = (Func<Page, AlertArguments, Task<bool>>)Alert,
            ["Microsoft.Maui.Controls.DisplayActionSheet"] = (Func<Page, ActionSheetArguments, Task<string>>)ActionSheet,
            ["Microsoft.Maui.Controls.DisplayPrompt"] = (Func<Page, PromptArguments, Task<string>>)Prompt,
        }));
        app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        Attach(app, new StubElementHandler());
        // Pages get handlers once their window has one (dialogs need that order).
        app.DescendantAdded += (s, e) => { if (Window?.Handler != null) AttachPages(e.Element); };
        OpenWindow();
    }

    void OpenWindow()
    {
        Window = null;
        var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
        Attach(window, new StubElementHandler());
        Window = window;
        AttachPages(Window);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
        ShowShellContent();
    }

    /// <summary>Closes the app and starts it again: the window is destroyed and a new app is built (App's
    /// constructor and OnStart run again); only the app's static fields stay, as the process does.
    /// clearPreferences starts as a first-run user (the ServerAddress preference is kept). Returns the new screen.</summary>
    public string Restart(bool clearPreferences = true)
    {
        ui.Run(() =>
        {
            var old = (IWindow)Window;
            old.Deactivated();
            old.Stopped();
            old.Destroying();
            if (clearPreferences)
            {
                var server = preferences.Get<string>("ServerAddress", null);
                preferences.Clear();
                if (server != null) preferences.Set("ServerAddress", server);
            }
            Launch();
        });
        return Settled();
    }

    void Attach(Element element, IElementHandler handler)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    void AttachView(Element element) => Attach(element, new StubViewHandler());

    void AttachPages(Element element)
    {
        if (element is Page page && page.Handler == null)
            Attach(page, new StubViewHandler());
        if (element is Shell shell)
        {
            shell.Navigated -= OnShellNavigated;
            shell.Navigated += OnShellNavigated;
        }
        foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            AttachPages(child);
    }

    void OnShellNavigated(object sender, ShellNavigatedEventArgs e) => ShowShellContent();

    /// <summary>A Shell never creates its ShellContent's page without a platform: create it as the platform would.</summary>
    void ShowShellContent()
    {
        if (Window?.Page is Shell shell)
            (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();
    }

    Page Visible(Page page)
    {
        var modal = Window?.Navigation?.ModalStack;
        if (page == Window?.Page && modal != null && modal.Count > 0)
            page = modal[modal.Count - 1];
        return page switch
        {
            Shell shell => shell.CurrentPage == null ? shell : Visible(shell.CurrentPage),
            NavigationPage navigation => Visible(navigation.CurrentPage),
            _ => page,
        };
    }

    // ---- dialogs, answered by the preceding "answer TEXT" or else by accept (alerts) or the first choice

    string TakeAnswer()
    {
        var answer = nextAnswer;
        nextAnswer = null;
        return answer;
    }

    static bool Is(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

    Task<bool> Alert(Page page, AlertArguments args)
    {
        var answer = TakeAnswer();
        bool result = args.Accept != null && (answer == null || Is(answer, args.Accept) || !Is(answer, args.Cancel));
        var buttons = string.Join(" ", new[] { args.Accept, args.Cancel }.Where(b => b != null).Select(b => "[" + b + "]"));
        Report($"alert \"{args.Title}\": {OneLine(args.Message)} {buttons} -> {(result ? args.Accept : args.Cancel)}");
        return Task.FromResult(result);
    }

    Task<string> ActionSheet(Page page, ActionSheetArguments args)
    {
        var answer = TakeAnswer();
        var choices = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
        var result = answer == null ? choices.FirstOrDefault() : choices.FirstOrDefault(c => Is(c, answer)) ?? answer;
        Report($"action sheet \"{args.Title}\": {string.Join(" ", choices.Select(c => "[" + c + "]"))} -> {result}");
        return Task.FromResult(result);
    }

    Task<string> Prompt(Page page, PromptArguments args)
    {
        var answer = TakeAnswer();
        var result = answer == null ? args.InitialValue ?? "" : Is(answer, args.Cancel) ? null : answer;
        Report($"prompt \"{args.Title}\": {OneLine(args.Message)} [{args.Accept}] [{args.Cancel}] -> {(result == null ? args.Cancel : "\"" + result + "\"")}");
        return Task.FromResult(result);
    }

    static string OneLine(string text) => (text ?? "").Replace("\r", "").Trim().Replace("\n", " / ");

    static string Where(Exception ex)
    {
        var frame = ex.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("galbedex"));
        return frame == null ? "" : " (" + frame + ")";
    }

    void Report(string text)
    {
        lock (eventsGate) events.Add("! " + text);
    }

    string TakeEvents()
    {
        lock (eventsGate)
        {
            var text = string.Concat(events.Select(e => e + "\n"));
            events.Clear();
            return text;
        }
    }

    // ---- commands

    /// <summary>Runs one command line (design.md's command set), waits until the app is idle, and returns what
    /// happened (alerts, opens, errors, each on a "! " line) followed by the current page as text.</summary>
    public string Do(string command)
    {
        command = (command ?? "").Trim();
        if (command.Length == 0) return Settled();
        var space = command.IndexOf(' ');
        var verb = (space < 0 ? command : command[..space]).ToLowerInvariant();
        var rest = space < 0 ? "" : command[(space + 1)..].Trim();
        try
        {
            ui.Run(() => Command(verb, rest));
        }
        catch (HostException ex)
        {
            Report(ex.Message);
        }
        catch (Exception ex)
        {
            while (ex is TargetInvocationException { InnerException: not null }) ex = ex.InnerException;
            Report("crash " + ex.GetType().Name + ": " + ex.Message + Where(ex));
        }
        return Settled();
    }

    void Command(string verb, string rest)
    {
        var page = Visible(Window.Page);
        var (name, text) = Split(rest);
        switch (verb)
        {
            case "tap": Drive.Tap(page, rest, AttachView); break;
            case "type": Drive.Type(page, name, text, AttachView); break;
            case "pick": Drive.Pick(page, name, text, AttachView); break;
            case "date": Drive.Date(page, name, text, AttachView); break;
            case "toggle": Drive.Toggle(page, rest, AttachView); break;
            case "row": Drive.Row(page, name, text); break;
            case "answer": nextAnswer = rest; break;
            case "offline": connectivity.Switch(NetworkAccess.None); break;
            case "online": connectivity.Switch(NetworkAccess.Internet); break;
            case "back":
                var modal = Window.Navigation.ModalStack;
                if (modal.Count > 0)
                {
                    if (!modal[^1].SendBackButtonPressed()) _ = Window.Navigation.PopModalAsync();
                }
                else if (!Window.Page.SendBackButtonPressed())
                    throw new HostException("back: nothing to go back to (a phone would close the app)");
                break;
            case "quit": break;
            default: throw new HostException($"unknown command \"{verb}\" (tap, type, pick, date, toggle, row, answer, offline, online, back, quit)");
        }
    }

    static (string Name, string Text) Split(string rest)
    {
        var space = rest.IndexOf(' ');
        return space < 0 ? (rest, "") : (rest[..space], rest[(space + 1)..].Trim());
    }

    string Settled()
    {
        WaitIdle();
        var screen = ui.Run(() => ScreenText.Render(Visible(Window?.Page)));
        return TakeEvents() + screen;
    }

    /// <summary>Waits until the UI thread has no work, no HTTP call is in flight and no pool work waits (a server call
    /// the app starts with Task.Run, a reply being read) for Settle, or Timeout.</summary>
    public bool WaitIdle()
    {
        var start = DateTime.UtcNow;
        DateTime? quietSince = null;
        while (DateTime.UtcNow - start < Timeout)
        {
            if (ui.IsBusy || http.IsBusy || ThreadPool.PendingWorkItemCount > 0)
                quietSince = null;
            else if (quietSince == null)
                quietSince = DateTime.UtcNow;
            else if (DateTime.UtcNow - quietSince >= Settle)
                return true;
            Thread.Sleep(5);
        }
        Report($"still busy after {Timeout.TotalSeconds:0} s");
        return false;
    }

    /// <summary>Runs code on the UI thread (for tests that look into pages or view models).</summary>
    public T Run<T>(Func<T> func) => ui.Run(func);

    public void Run(Action action) => ui.Run(action);
}

/// <summary>A command that cannot be carried out (no such element, disabled, bad value): printed, not thrown.</summary>
public sealed class HostException : Exception
{
    public HostException(string message) : base(message) { }
}
