// Jobs J1-J5 and J23-J27: first-run setup, PIN login, properties, home counts, bookings lists, the More menu
// and the bottom bar, driven as a user drives them; then the PIN checks, count parsing and the list alerts.
using System.Text.RegularExpressions;
using System.Xml.Linq;
using galbedex.Models;
using galbedex.ViewModels;
using galbedex.Views;

namespace galbedex.Tests;

[Collection("phone")]
public class SetupAndHomeTests
{
    /// <summary>
    /// The collection's shared phone: one app and one server for every test.
    /// </summary>
    readonly PhoneFixture phone;

    public SetupAndHomeTests(PhoneFixture phone) => this.phone = phone;

    /// <summary>
    /// The date form the console commands and the server requests take.
    /// </summary>
    static string Day(DateTime d) => d.ToString("yyyy-MM-dd");

    /// <summary>What the server itself answers for a property's four counts on a day.</summary>
    string[] ServerCounts(int ghid, DateTime day)
    {
        using var http = new HttpClient();
        var body = $"<bookings><property hotel_id=\"DEMO\" ghid=\"{ghid}\" key=\"k\"/><request statusdate=\"{Day(day)}\"/></bookings>";
        // Blocks on the posted request, which is enough for a synchronous test helper.
        var reply = http.PostAsync(phone.ServerAddress + "home", new StringContent(body)).Result.Content.ReadAsStringAsync().Result;
        // The counts element holds four parts split on '/', such as "3/1/2/0", in the same order
        // as the home buttons.
        return XDocument.Parse(reply).Root.Element("counts").Value.Split('/');
    }

    /// <summary>The four count buttons of HomePage, as printed.</summary>
    static string[] HomeCounts(string screen) =>
        Regex.Matches(screen, @"^(?:Arrivals|Departures|Stay Overs|Provisional) \| \[(\d+)\]", RegexOptions.Multiline)
            .Select(m => m.Groups[1].Value).ToArray();

    /// <summary>The counts of a property's row in PropertiesView, as printed.</summary>
    static string[] RowCounts(string screen, string property) =>
        Regex.Match(screen, Regex.Escape("[" + property + "]") + @" \| Arrivals \| (\d+) \| Departures \| (\d+) \| Stay Overs \| (\d+) \| Provisional \| (\d+)")
            .Groups.Values.Skip(1).Select(g => g.Value).ToArray();

    /// <summary>Taps HomePage's count button k (0 arrivals .. 3 provisional): they have no names, and their
    /// texts (the counts) may be alike.</summary>
    string TapCount(int k)
    {
        // The page is read and the button clicked on the UI thread. The k-th Button in visual tree
        // order is the k-th count.
        var page = (ContentPage)phone.CurrentPage;
        phone.Phone.Run(() => ((IButton)page.Content.GetVisualTreeDescendants().OfType<Button>().ElementAt(k)).Clicked());
        // An empty command prints what the click led to.
        return phone.Do("");
    }

    /// <summary>
    /// Preferences are read on the UI thread; a missing key gives "".
    /// </summary>
    string Pref(string key) => phone.Phone.Run(() => Preferences.Get(key, ""));

    /// <summary>
    /// Retypes every field each time, so each call checks one set of inputs on its own.
    /// </summary>
    string SetUp(string user, string pin, string repeat) =>
        phone.Do("type PropertyCode DEMO", "type Username " + user, "type NewPin " + pin, "type RepeatPin " + repeat, "tap Save");

    [Fact]
    public void J1_first_run_saves_the_credentials_and_opens_the_PIN_login()
    {
        phone.StartFresh();
        phone.Do("tap Continue");
        var screen = SetUp("senior", "2468", "2468");
        Assert.StartsWith("== LoginPage", screen);
        // Setup saves the code, user and PIN, and stores PropertyID "1".
        Assert.Equal(("DEMO", "senior", "2468", "1"), (Pref("PropertyCode"), Pref("Username"), Pref("Userpin"), Pref("PropertyID")));
    }

    [Fact]
    public void J2_second_start_asks_for_the_PIN_refuses_a_wrong_one_and_log_out_returns_to_it()
    {
        phone.LogIn();
        var screen = phone.Restart();
        Assert.StartsWith("== LoginPage", screen);
        screen = phone.Do("type Pin 9999", "tap Log In");
        Assert.Contains("! alert \"Input Error\": The PIN is incorrect.", screen);
        // The line after the alert is the page heading, so the login page stays.
        Assert.StartsWith("== LoginPage", screen.Split('\n')[1]);
        screen = phone.Do("type Pin 1234", "tap Log In");
        Assert.Contains("== PropertiesView", screen);
        // The agents list is filled after login, which shows the static data was loaded.
        Assert.Contains("(Private)", phone.Phone.Run(() => App.Agents));   // StaticData filled the pickers' lists
        screen = phone.Do("row 1", "tap Log Out");
        Assert.StartsWith("== LoginPage", screen);
    }

    [Fact]
    public void J3_property_list_shows_the_picked_dates_counts_and_a_tap_opens_that_propertys_home()
    {
        phone.LogIn();
        // Tomorrow, so the list is shown for a date other than the one it opens on.
        var day = DateTime.Today.AddDays(1);
        var screen = phone.Do("tap Properties", "date pickerButton " + Day(day));
        // Each property's row must match the server's own counts for that day.
        Assert.Equal(ServerCounts(1, day), RowCounts(screen, "Seaview Guest House"));
        Assert.Equal(ServerCounts(2, day), RowCounts(screen, "Garden Cottages"));

        screen = phone.Do("row 2");
        Assert.StartsWith("== HomePage \"Garden Cottages\"", screen);
        // The home page takes the date picked on the list.
        Assert.Contains("pickerButton: date " + Day(day), screen);
        Assert.Equal(ServerCounts(2, day), HomeCounts(screen));

        // Offline, a tap on a property alerts and stays on the list.
        phone.Do("back");
        App.NetworkStatus = false;
        try { screen = phone.Do("row 1"); }
        finally { App.NetworkStatus = true; }
        Assert.Contains("! alert \"No Internet\"", screen);
        // The offline tap alerts and leaves the list open.
        Assert.Contains("== PropertiesView", screen);

        // With the server unreachable, the list and a tap on a property alert and stay on the list.
        foreach (var command in new[] { "date pickerButton " + Day(day.AddDays(1)), "row 1" })
        {
            screen = phone.Unreachable(command);
            Assert.Contains("! alert \"Error\": iGEMS server error.", screen);
            Assert.DoesNotContain("crash", screen);
            Assert.Contains("== PropertiesView", screen);
        }
    }

    [Fact]
    public void J4_home_counts_follow_the_picked_date()
    {
        phone.LogIn();
        // Count parsing: the day in the next fortnight whose four counts differ most, so a part read into the
        // wrong button shows.
        var day = Enumerable.Range(1, 14).Select(d => DateTime.Today.AddDays(d))
            .OrderByDescending(d => ServerCounts(1, d).Distinct().Count()).First();
        var screen = phone.Do("date pickerButton " + Day(day));
        Assert.Equal(ServerCounts(1, day), HomeCounts(screen));
    }

    [Fact]
    public void J5_a_count_opens_its_bookings_list_and_a_row_opens_the_booking()
    {
        var screen = phone.LogIn();
        var counts = HomeCounts(screen);
        // The first nonzero count, so its list has rows to open.
        int k = Array.FindIndex(counts, c => c != "0");
        Assert.True(k >= 0, "no bookings today at Seaview Guest House");
        screen = TapCount(k);
        Assert.StartsWith("== BookingsPage", screen);
        // The list heading names the count's kind and the date as dd MMM yyyy.
        Assert.Contains(new[] { "Arrivals", "Departures", "Stay Overs", "Provisional" }[k] + "\n" + DateTime.Today.ToString("dd MMM yyyy"), screen);
        // The number of rows equals the count shown on the button.
        Assert.Contains($"({counts[k]} rows)", screen);
        // The surname is read from the first row, "  1. Surname,", so the detail page can be
        // checked against it.
        var surname = Regex.Match(screen, @"^  1\. (\w+),", RegexOptions.Multiline).Groups[1].Value;

        screen = phone.Do("row 1");
        Assert.StartsWith("== BookingDetailPage", screen);
        Assert.Contains("Surname: | " + surname, screen);
    }

    [Fact]
    public void J23_change_PIN_saves_the_new_PIN_and_returns_to_the_login()
    {
        phone.LogIn();
        // Row 1 of More is the change-PIN page. After the change, the app goes to the login.
        var screen = phone.Do("tap More", "row 1", "type OldPin 1234", "type NewPin 5678", "type RepeatPin 5678", "tap Save New PIN");
        Assert.StartsWith("== LoginPage", screen);
        // The old PIN is refused now.
        Assert.Contains("The PIN is incorrect.", phone.Do("type Pin 1234", "tap Log In"));
        Assert.Contains("== PropertiesView", phone.Do("type Pin 5678", "tap Log In"));
    }

    [Fact]
    public void J24_reset_needs_the_switch_then_blanks_the_credentials_and_a_first_run_follows()
    {
        phone.LogIn();
        // The theme is switched to dark first, so the reset can be seen to bring back light.
        var screen = phone.Do("tap More", "toggle SwitchTheme", "row 2");
        Assert.StartsWith("== ResetView", screen);
        // The reset button is hidden until the switch is on.
        Assert.DoesNotContain("[Reset iGEMS Mobile]", screen);
        screen = phone.Do("toggle SwitchReset");
        Assert.Contains("[Reset iGEMS Mobile]", screen);
        screen = phone.Do("tap Reset iGEMS Mobile");
        Assert.StartsWith("== StartupPage ==", screen);
        // The credentials are blank and PropertyID is "0", so the next start is a first run.
        Assert.Equal(("", "", "0"), (Pref("Username"), Pref("Userpin"), Pref("PropertyID")));
        Assert.Equal(AppTheme.Light, phone.Phone.Run(() => Application.Current.UserAppTheme));   // the first run's theme
        Assert.StartsWith("== StartupPage ==", phone.Restart());
    }

    [Fact]
    public void J25_theme_switch_is_saved_and_applied()
    {
        phone.LogIn();
        phone.Do("tap More", "toggle SwitchTheme");
        // The toggle applies the theme at once.
        Assert.Equal(AppTheme.Dark, phone.Phone.Run(() => Application.Current.UserAppTheme));

        phone.Restart();
        // The restart keeps the preference, so dark is applied again at start.
        Assert.Equal(AppTheme.Dark, phone.Phone.Run(() => Application.Current.UserAppTheme));
        var screen = phone.Do("type Pin 1234", "tap Log In", "row 1", "tap More");
        Assert.Contains("SwitchTheme: switch on", screen);
        phone.Do("toggle SwitchTheme");
        // Toggling back applies light and saves CurrentTheme as "False".
        Assert.Equal((AppTheme.Light, "False"), (phone.Phone.Run(() => Application.Current.UserAppTheme), Pref("CurrentTheme")));
    }

    [Fact]
    public void J26_about_opens_and_its_link_opens_the_vendor_site()
    {
        phone.LogIn();
        var screen = phone.Do("tap More", "row 3");
        Assert.StartsWith("== AboutPage", screen);
        // The link is reported as a browser open, not as a page.
        Assert.Contains("! browser https://www.hotelvendor.example", phone.Do("tap Learn more"));
    }

    [Fact]
    public void J27_bottom_bar_replaces_the_windows_page()
    {
        phone.LogIn();
        // Each bottom-bar tap replaces the window's page rather than pushing one.
        foreach (var (tap, page) in new[] { ("Calendar", "AvailabilityPage"), ("New", "BookPage"), ("Search", "SearchPage"), ("More", "MoreOptionsPage"), ("Home", "HomePage") })
        {
            Assert.StartsWith("== " + page, phone.Do("tap " + tap));
            // A fresh window page: nothing to go back to.
            Assert.Contains("! back: nothing to go back to", phone.Do("back"));
        }
    }

    [Fact]
    public void Credentials_checks_refuse_missing_short_unrepeated_mismatched_PINs_and_an_unknown_user()
    {
        phone.StartFresh();
        // Saving with nothing entered gathers all three missing-field messages in one alert.
        var screen = phone.Do("tap Continue", "tap Save");
        Assert.Contains("\"Input Error\": Enter Property Code. / Enter Username. / Enter new PIN.", screen);
        // "12" has two digits, so the length check fails.
        Assert.Contains("New PIN must be 4 digits.", SetUp("manager", "12", ""));
        Assert.Contains("Enter Repeat PIN.", SetUp("manager", "1234", ""));
        Assert.Contains("New PIN must match Repeat PIN.", SetUp("manager", "1234", "4321"));
        // The server does not know this user, so setup alerts, stays on StartupPage2 and saves no
        // username.
        screen = SetUp("nobody", "1234", "1234");
        Assert.Contains("! alert \"Error\": Unauthorised iGEMS User.", screen);
        Assert.Contains("== StartupPage2", screen);
        Assert.Equal("", Pref("Username"));
    }

    [Fact]
    public void Change_PIN_checks_give_their_six_messages_and_keep_the_PIN()
    {
        phone.LogIn();
        phone.Do("tap More", "row 1");
        // These six steps give the change-PIN page's six messages in turn.
        Assert.Contains("Enter current PIN. / Enter new PIN.", phone.Do("tap Save New PIN"));
        Assert.Contains("The current PIN is incorrect.", phone.Do("type OldPin 9999", "type NewPin 123", "tap Save New PIN"));
        // The same fields are still filled, so the three-digit new PIN now gives the length
        // message.
        Assert.Contains("New PIN must be 4 digits.", phone.Do("tap Save New PIN"));
        Assert.Contains("Enter Repeat PIN.", phone.Do("type OldPin 1234", "type NewPin 5678", "tap Save New PIN"));
        var screen = phone.Do("type RepeatPin 5679", "tap Save New PIN");
        Assert.Contains("\"Input Error\": New PIN must match Repeat PIN.", screen);
        Assert.Contains("== ChangePinPage", screen);
        // No attempt saved, so the stored PIN is still 1234.
        Assert.Equal("1234", Pref("Userpin"));
    }

    [Fact]
    public void Zero_counts_and_a_No_ref_row_alert_instead_of_opening()
    {
        phone.LogIn();
        var screen = phone.Do("date pickerButton 2039-01-05");
        // All four counts are zero on this date, so each tap below should alert.
        Assert.Equal(new[] { "0", "0", "0", "0" }, HomeCounts(screen));
        string[] alerts = { "There are no arrivals on the selected date.", "There are no departures on the selected date.",
            "There are no stay overs on the selected date.", "There are no provisional bookings." };
        // Each zero count alerts with its own message and stays on HomePage.
        for (int k = 0; k < 4; k++)
        {
            screen = TapCount(k);
            Assert.Contains("! alert \"Alert\": " + alerts[k], screen);
            Assert.Contains("== HomePage", screen);
        }

        // An online-agency calendar row ("No ref") has no booking to open.
        screen = phone.Do("date pickerButton " + Day(DateTime.Today));
        // Today's first nonzero count opens a real list to add the test row to.
        TapCount(Array.FindIndex(HomeCounts(screen), c => c != "0"));
        var list = (BookingsPage)phone.CurrentPage;
        // A row with BookingRef "No ref" is inserted first on the UI thread, so "row 1" taps it.
        phone.Phone.Run(() => ((BookingsViewModel)list.BindingContext).Items.Insert(0, new BookingItems { Surname = "OTA", BookingRef = "No ref" }));
        screen = phone.Do("row 1");
        // The "No ref" row alerts instead of opening a booking, and the list stays open.
        Assert.Contains("! alert \"Alert\": There is no booking related to this OTA calendar event.", screen);
        Assert.Contains("== BookingsPage", screen);
    }
}
