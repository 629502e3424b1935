// The tests' phone: the hotel server stand-in in-process on a free loopback port and the app started once
// (MAUI's Application.Current is static) through the phone stand-in, with its own preferences file.
// Tests drive it with the console's commands (Do), so a test takes the path a user's run takes.
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Storage;
using PhoneHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace galbedex.Tests;

public sealed class PhoneFixture : IAsyncLifetime
{
    WebApplication server;

    /// <summary>The app's server address: the in-process hotel server's "/mobile/" (the ServerAddress preference).</summary>
    public string ServerAddress { get; private set; }

    public string PreferencesFile { get; private set; }

    public Phone Phone { get; private set; }

    /// <summary>Runs one command (tap, type, pick, date, toggle, row, answer, back) and returns what was
    /// printed: "! " lines for alerts, opens and errors, then the page.</summary>
    public string Do(string command) => Phone.Do(command);

    /// <summary>Runs the commands in turn and returns what the last one printed.</summary>
    public string Do(params string[] commands)
    {
        string printed = Screen;
        foreach (var command in commands) printed = Do(command);
        return printed;
    }

    /// <summary>Runs the commands with the app's ServerAddress setting at a port where no server listens, then
    /// points it back; returns what the last one printed.</summary>
    public string Unreachable(params string[] commands)
    {
        Preferences.Set("ServerAddress", "http://127.0.0.1:1/mobile/");
        try { return Do(commands); }
        finally { Preferences.Set("ServerAddress", ServerAddress); }
    }

    /// <summary>The current page as text.</summary>
    public string Screen => Phone.Screen;

    /// <summary>The page the user sees (read its controls inside Phone.Run, on the UI thread).</summary>
    public Page CurrentPage => Phone.CurrentPage;

    /// <summary>Starts the app again as a first-run user (preferences cleared but for ServerAddress) and returns
    /// the first page, so a test does not depend on where an earlier one left the app.</summary>
    public string StartFresh() => Phone.Restart(clearPreferences: true);

    /// <summary>Starts the app again keeping the preferences (a returning user).</summary>
    public string Restart() => Phone.Restart(clearPreferences: false);

    /// <summary>A name no other test uses: prefix and six hex digits.</summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..6];

    /// <summary>A first run as the seed's user (property code DEMO), PIN login, then a tap on property
    /// row (1 Seaview Guest House, 2 Garden Cottages): returns HomePage's screen.</summary>
    public string LogIn(string user = "manager", int property = 1)
    {
        StartFresh();
        return Do("tap Continue", "type PropertyCode DEMO", "type Username " + user, "type NewPin 1234",
            "type RepeatPin 1234", "tap Save", "type Pin 1234", "tap Log In", "row " + property);
    }

    public async Task InitializeAsync()
    {
        server = await HotelServer.HotelServerHost.StartAsync("http://127.0.0.1:0");
        ServerAddress = server.Urls.First().TrimEnd('/') + "/mobile/";
        PreferencesFile = Path.Combine(Path.GetTempPath(), "galbedex-tests-" + Guid.NewGuid().ToString("N"), "preferences.json");
        Phone = Phone.Start(ServerAddress, PreferencesFile);
    }

    public async Task DisposeAsync()
    {
        await server.StopAsync();
        await server.DisposeAsync();
        try { Directory.Delete(Path.GetDirectoryName(PreferencesFile), recursive: true); } catch (IOException) { }
    }
}

[CollectionDefinition("phone")]
public sealed class PhoneCollection : ICollectionFixture<PhoneFixture> { }
