// Jobs J18-J22 (rates, rate updates, audit trail, occupancy, bookings summary) run as a user runs them, then the
// rules they rest on. Rates are changed only on far-off days of 2033 and bookings are made in a random month
// of 2035-2040, so other tests' data does not meet them.
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static galbedex.Tests.PhoneFixture;

namespace galbedex.Tests;

[Collection("phone")]
public class RatesAndReportsTests
{
    /// <summary>
    /// Shared by all tests in the class. The fixture's assembly attribute turns off parallel runs,
    /// so only one test uses it at a time.
    /// </summary>
    static readonly Random random = new();
    readonly PhoneFixture phone;

    public RatesAndReportsTests(PhoneFixture phone) => this.phone = phone;

    /// <summary>
    /// Next(6) gives 0..5 and Next(12) gives 0..11, so this is the first of a month from 2035 to
    /// 2040. For example, 3 and 0 give 2038-01-01.
    /// </summary>
    static DateTime SomeMonth() => new(2035 + random.Next(6), 1 + random.Next(12), 1);

    /// <summary>The list row (its line, "N. ...") that holds text.</summary>
    static string Row(string screen, string text) =>
        screen.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => Regex.IsMatch(l, @"^\d+\. ") && l.Contains(text))
        ?? throw new Xunit.Sdk.XunitException($"no row with \"{text}\" in:\n{screen}");

    /// <summary>
    /// The text before the first '.' of the matching row, so "12. Totals | ..." gives 12.
    /// </summary>
    static int RowNumber(string screen, string text) => int.Parse(Row(screen, text).Split('.')[0]);

    /// <summary>
    /// The first capture group read as an int. If the pattern does not match, the empty group makes
    /// int.Parse throw and the test fails.
    /// </summary>
    static int Number(string screen, string pattern) => int.Parse(Regex.Match(screen, pattern).Groups[1].Value);

    /// <summary>Home -> Rates, the plan's days from a date.</summary>
    string ViewRates(string plan, DateTime from, int days)
    {
        // LogIn starts fresh, so the test begins on Seaview Guest House's HomePage whatever an
        // earlier test left.
        phone.LogIn();
        // Dates go to the console's date command as yyyy-MM-dd.
        return phone.Do("tap Rates", "pick PlanPicker " + plan, $"date DatePicker {from:yyyy-MM-dd}", "type numericDays " + days, "tap View Rates");
    }

    /// <summary>The entry page of the first day shown.</summary>
    string EditRate(string plan, DateTime from, int days)
    {
        ViewRates(plan, from, days);
        // The first row is the from date, so the entry page opens on that day.
        return phone.Do("row 1");
    }

    /// <summary>A confirmed booking through New Reservation (agent and discount so every total has a value).</summary>
    string Book(string surname, DateTime arrive, string room, string type) =>
        phone.Do("tap New", "tap New Reservation", "pick StatusPicker Confirmed", "type SurnameEdit " + surname, "type ForenameEdit Ann",
            "pick AgentPicker Sunshine Tours", $"date pickerArrive {arrive:yyyy-MM-dd}", $"date pickerDepart {arrive.AddDays(3):yyyy-MM-dd}",
            "pick RoomPicker " + room, "pick RoomTypePicker " + type, "type RateEdit 100.00", "type DiscountEdit 10", "tap Save Booking");

    /// <summary>Home -> Audit, which opens on today's date.</summary>
    string AuditToday() => phone.Do("tap Home", "tap Audit");

    [Fact]
    public void J18_Rates_show_each_day_of_the_plan_with_its_rates_and_restrictions()
    {
        // Three days from 2033-01-03 give exactly the rows for the 3rd, 4th and 5th.
        var screen = ViewRates("Family Standard", new DateTime(2033, 1, 3), 3);
        Assert.Contains("list List#1 (3 rows):", screen);
        foreach (var day in new[] { "2033-01-03", "2033-01-04", "2033-01-05" })
        {
            var row = Row(screen, day);
            // This plan has four adult rates, one child rate and one infant rate, all on one line.
            Assert.Contains("Adult rate:  110.00 / 120.00 / 130.00 / 140.00 / Child rate:  15.00 / Infant rate:  0.00", row);
            Assert.Contains("Closed: No | Closed to Arr: No | Closed to Dep: No | Min Stay: 0", row);
        }
    }

    [Fact]
    public void J19_A_rate_change_for_chosen_weekdays_shows_when_the_rates_are_viewed_again()
    {
        // 2033-05-02 is a Monday: Monday is unticked, the rest of the week is changed.
        var screen = EditRate("Double Standard", new DateTime(2033, 5, 2), 7);
        // The entry page opens on the tapped day only, so from and to both show 2033-05-02.
        Assert.StartsWith("== RatesEntryPage", screen);
        Assert.Contains("Double Standard", screen);
        Assert.Contains("pickerFrom: date 2033-05-02", screen);
        Assert.Contains("pickerTo: date 2033-05-02", screen);
        // Entry#1 is prefilled with the day's current first adult rate.
        Assert.Contains("Entry#1: \"85.00\"", screen);
        Assert.Contains("CheckBox#1: checkbox on", screen);

        // Per the checks below, Entry#1 is the first adult rate, Entry#3 the child rate, Switch#2
        // closed to arrival and Entry#6 the minimum stay. The range runs Monday to Sunday.
        screen = phone.Do("toggle CheckBox#1", "date pickerTo 2033-05-08", "type Entry#1 91.50", "type Entry#3 22.00",
            "toggle Switch#2", "type Entry#6 3", "tap Save");
        // Save goes back to RatesPage, which keeps the start date that was viewed.
        Assert.StartsWith("== RatesPage", screen);
        Assert.Contains("DatePicker: date 2033-05-02", screen);

        // Seven days again, so every day of the changed range is listed.
        screen = phone.Do("type numericDays 7", "tap View Rates");
        var monday = Row(screen, "2033-05-02");
        // Monday was unticked, so it keeps 85.00 and child 20.00. The second adult rate stays
        // 95.00 because Entry#2 was never typed.
        Assert.Contains("Adult rate:  85.00 / 95.00 / Child rate:  20.00", monday);
        Assert.Contains("Closed to Arr: No", monday);
        // Tuesday, Thursday and Sunday sample the ticked days at the start, middle and end of the
        // range.
        foreach (var day in new[] { "2033-05-03", "2033-05-05", "2033-05-08" })
        {
            var row = Row(screen, day);
            Assert.Contains("Adult rate:  91.50 / 95.00 / Child rate:  22.00", row);
            Assert.Contains("Closed to Arr: YES", row);
            Assert.Contains("Min Stay: 3", row);
        }
    }

    [Fact]
    public void J20_Audit_lists_the_days_actions_and_a_booking_row_opens_the_booking()
    {
        // A unique surname means Row finds this booking and no other test's.
        var surname = Unique("Aud");
        phone.LogIn();
        // The arrival is years ahead, yet the audit lists it today because the action, not the
        // stay, falls today.
        Book(surname, SomeMonth().AddDays(9), "Room 2", "Double");

        var screen = AuditToday();
        Assert.Contains("User: manager", Row(screen, surname));
        Assert.Contains("New booking, Room 2", Row(screen, surname));

        // Other actions today also fill the list, so the row number is looked up by surname.
        screen = phone.Do("row " + RowNumber(screen, surname));
        Assert.StartsWith("== BookingDetailPage", screen);
        Assert.Contains("Surname: | " + surname, screen);
    }

    [Fact]
    public void J21_Occupancy_shows_booked_and_available_for_the_month_and_each_rooms_share()
    {
        var month = SomeMonth();
        phone.LogIn();
        // The 15th is picked, but the page shows the month from its first day, as the next
        // assertion checks.
        var before = phone.Do("tap Occupancy", $"date pickerButton {month.AddDays(14):yyyy-MM-dd}");
        Assert.Contains($"pickerButton: date {month:yyyy-MM-dd}", before);

        // Back to HomePage, where Book's "tap New" is on the bottom bar.
        phone.Do("back");
        // The arrival falls on day 1 to 25 and the stay is three nights, so it ends inside the
        // month.
        Book(Unique("Occ"), month.AddDays(random.Next(25)), "Family Suite", "Family");
        var after = phone.Do("tap Home", "tap Occupancy", $"date pickerButton {month.AddDays(14):yyyy-MM-dd}");

        // Booked rises with the new booking; the screen is the failure message.
        Assert.True(Number(after, @"Booked: (\d+)") > Number(before, @"Booked: (\d+)"), after);
        // Booked and Available are percentages of the month, so they add to 100.
        Assert.Equal(100, Number(after, @"Booked: (\d+)") + Number(after, @"Available: (\d+)"));
        // The booking is in Family Suite, so that room's share must rise.
        Assert.True(Number(after, @"Family Suite \| (\d+)%") > Number(before, @"Family Suite \| (\d+)%"), after);
        Assert.Contains("Room 1 |", after);
    }

    [Fact]
    public void J22_Bookings_summary_lists_the_months_bookings_with_totals_and_a_row_opens_its_booking()
    {
        var surname = Unique("Sum");
        var month = SomeMonth();
        phone.LogIn();
        Book(surname, month.AddDays(4), "Room 1", "Double");

        var screen = phone.Do("tap Home", "tap Bookings", $"date pickerButton {month.AddDays(20):yyyy-MM-dd}");
        Assert.Contains($"pickerButton: date {month:yyyy-MM-dd}", screen);
        // Three nights at 100.00 make 300.00 gross, and the 10 percent discount is 30.00.
        Assert.Contains("Sunshine Tours | 10 | 10 | 1 | 3 | 100.00 | 300.00 | 30.00", Row(screen, surname));
        // The totals row is numbered like any booking row.
        Assert.StartsWith(RowNumber(screen, "Totals") + ". Totals", Row(screen, "Totals"));

        screen = phone.Do("row " + RowNumber(screen, surname));
        Assert.StartsWith("== BookingDetailPage", screen);
        Assert.Contains("Surname: | " + surname, screen);

        // With the server unreachable the summary alerts and stays open.
        phone.Do("tap Home");
        // Unreachable restores ServerAddress after the tap.
        screen = phone.Unreachable("tap Bookings");
        Assert.Contains("! alert \"Error\": iGEMS server error.", screen);
        // Any "crash" text would mean the failure escaped instead of being alerted.
        Assert.DoesNotContain("crash", screen);
        Assert.Contains("== SummaryReportView", screen);
    }

    [Fact]
    public void Rate_entry_checks_gather_every_problem_in_one_alert_and_keep_the_page()
    {
        EditRate("Double Standard", new DateTime(2033, 1, 10), 1);
        // All seven weekdays are unticked, four fields are emptied by type with no text, and the
        // to date (the 9th) is set before the from date (the 10th).
        var screen = phone.Do(
            "toggle CheckBox#1", "toggle CheckBox#2", "toggle CheckBox#3", "toggle CheckBox#4", "toggle CheckBox#5", "toggle CheckBox#6", "toggle CheckBox#7",
            "type Entry#1", "type Entry#2", "type Entry#3", "type Entry#5", "date pickerTo 2033-01-09", "tap Save");
        // All problems are joined with " / " into one alert, with "Enter all rates." once for each
        // empty adult rate field.
        Assert.Contains("! alert \"Input Error\": Select at least one weekday. / Enter all rates. / Enter all rates. / Enter a child rate. / "
            + "Enter a percent adj. / Arrive must be before or same as Departure. [OK]", screen);
        // Preceded by a newline, this matches the page heading printed after the alert line, so
        // the entry page is still open.
        Assert.Contains("\n== RatesEntryPage", screen);
    }

    [Fact]
    public void Adult_rates_are_joined_in_occupancy_order_and_split_back_into_rows()
    {
        // Family Standard's adult rates are labelled by occupancy, from 1 Adult to 4 Adults.
        var screen = EditRate("Family Standard", new DateTime(2033, 8, 1), 1);
        Assert.Contains("1 Adult:", screen);
        Assert.Contains("4 Adults:", screen);

        // A different value in each row, so any reordering when joining or splitting shows.
        phone.Do("type Entry#1 101", "type Entry#2 102", "type Entry#3 103", "type Entry#4 104", "tap Save");
        screen = phone.Do("tap View Rates");
        // The saved rates come back joined in row order, each with two decimals.
        Assert.Contains("Adult rate:  101.00 / 102.00 / 103.00 / 104.00 / Child rate:  15.00", Row(screen, "2033-08-01"));

        screen = phone.Do("row 1");
        // Reopening splits them back into Entry#1..4 as 101.00..104.00, so typing 101 is shown as
        // 101.00.
        for (int i = 1; i <= 4; i++) Assert.Contains($"Entry#{i}: \"10{i}.00\"", screen);
        // The child rate, untouched, stays 15.00 in Entry#5.
        Assert.Contains("Entry#5: \"15.00\"", screen);
    }

    [Fact]
    public async Task Summary_totals_row_takes_the_servers_totals_and_opens_no_booking()
    {
        var month = SomeMonth();
        phone.LogIn();
        Book(Unique("Tot"), month.AddDays(2), "Room 3", "Double");
        var screen = phone.Do("tap Home", "tap Bookings", $"date pickerButton {month:yyyy-MM-dd}");

        using var http = new HttpClient();
        // The same request is built by hand so the server's own totals can be compared with what
        // the app prints.
        var body = $"<bookingssummary><property hotel_id=\"DEMO\" ghid=\"1\" key=\"k\"/><request ReportDate=\"{month:yyyy-MM-dd}\"/></bookingssummary>";
        var reply = XDocument.Parse(await (await http.PostAsync(phone.ServerAddress + "bookingssummary", new StringContent(body))).Content.ReadAsStringAsync());
        var totals = reply.Root.Element("Totals");
        // The attributes are read in the column order of the printed row. A missing one casts to
        // null, and Join writes it as empty.
        var expected = string.Join(" | ", new[] { "days", "gross", "discount", "commission", "booking_total", "expenses", "paid", "balance" }
            .Select(a => (string)totals.Attribute(a)));
        // The app's totals row must end with the server's values, in this order.
        Assert.EndsWith("Totals | " + expected, Row(screen, "Totals"));

        screen = phone.Do("row " + RowNumber(screen, "Totals"));
        // The totals row has no booking, so tapping it alerts instead of opening one.
        Assert.Contains("! alert \"Alert\": There is no booking related to this row.", screen);

        // A month with no booking shows no rows at all, not even the totals.
        screen = phone.Do("date pickerButton 2002-02-01");
        Assert.Contains("list dataGrid: (no rows)", screen);
    }

    [Fact]
    public void Audit_block_row_opens_the_block_editor_and_offline_a_new_date_only_alerts()
    {
        // A unique description, typed into SurnameEdit, identifies the block in the audit list.
        var description = Unique("Paint");
        var from = SomeMonth().AddDays(20);
        phone.LogIn();
        phone.Do("tap New", "tap New Block", "type SurnameEdit " + description, $"date ArriveLabel {from:yyyy-MM-dd}",
            $"date DepartLabel {from.AddDays(1):yyyy-MM-dd}", "pick RoomPicker Room 3", "tap Save");

        var screen = AuditToday();
        // An audit row for a block opens NewBlockPage in edit mode, filled from that block.
        screen = phone.Do("row " + RowNumber(screen, description));
        Assert.StartsWith("== NewBlockPage", screen);
        Assert.Contains("EDIT BLOCK", screen);
        Assert.Contains($"SurnameEdit: \"{description}\"", screen);
        Assert.Contains($"ArriveLabel: date {from:yyyy-MM-dd}", screen);

        // Back to the audit page that holds today's rows.
        phone.Do("back");
        // The status is set on the UI thread through Run, so the next date change meets an offline
        // app.
        phone.Phone.Run(() => App.NetworkStatus = false);
        try
        {
            // Yesterday is picked, but offline the list still shows today's rows, as the last
            // assertion checks.
            screen = phone.Do($"date pickerButton {DateTime.Today.AddDays(-1):yyyy-MM-dd}");
            Assert.Contains("! alert \"No Internet\": Please connect to the internet and try again.", screen);
            Assert.Contains(description, Row(screen, description));
        }
        finally
        {
            // Restored in finally so later tests run online.
            phone.Phone.Run(() => App.NetworkStatus = true);
        }
    }
}
