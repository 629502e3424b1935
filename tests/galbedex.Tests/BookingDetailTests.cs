// Jobs J6-J10, J16, J17: a booking's detail tabs, notes, invoices, check-in/out, email, search and account
// entries, driven through the app; then the rules they rest on (account rows and balances, entry checks).
using System.Globalization;
using System.Text.RegularExpressions;
using galbedex.Views;

namespace galbedex.Tests;

/// <summary>
/// xUnit runs the tests of the "phone" collection one at a time and gives each class the
/// collection's PhoneFixture, so the steps of one test never interleave with another's on the
/// shared fixture.
/// </summary>
[Collection("phone")]
public class BookingDetailTests
{
    readonly PhoneFixture phone;

    public BookingDetailTests(PhoneFixture phone) => this.phone = phone;

    /// <summary>Logs in as user, searches for text and opens the first result.</summary>
    string Open(string text, string user = "manager")
    {
        // The user decides which role's permissions the later steps meet; the staff test passes
        // "staff".
        phone.LogIn(user);
        return Find(text);
    }

    /// <summary>From the bottom bar's Search: searches for text and opens the first result.</summary>
    string Find(string text) => phone.Do("tap Search", "type SearchText " + text, "tap SearchText", "row 1");

    /// <summary>
    /// Reads the first line of the form "Label: | value" (the colon is optional) and trims the
    /// value, which also drops a trailing carriage return; e.g. "  Booking Ref: | DEMO-1001" gives
    /// "DEMO-1001". When no line matches, Groups[1].Value is "", which is what J6's NotEqual check
    /// on Surname relies on.
    /// </summary>
    static string Value(string screen, string label) =>
        Regex.Match(screen, "^ *" + Regex.Escape(label) + ":? \\| (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();

    /// <summary>
    /// Parsing uses the invariant culture: "1,234.50" reads as 1234.50 and "-5.00" as -5; text that
    /// is not a number throws FormatException and fails the test.
    /// </summary>
    static decimal Money(string s) => decimal.Parse(s, NumberStyles.Number | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);

    /// <summary>The account tab's "charges | payments | balance" line.</summary>
    static decimal[] Balances(string screen) =>
        Regex.Match(screen, @"Charges \| Payments \| Balance\s+(\S+) \| (\S+) \| (\S+)").Groups.Values.Skip(1).Select(g => Money(g.Value)).ToArray();

    /// <summary>The account rows: description, label (charge/payment) and amount.</summary>
    static List<(int Row, string Desc, string Label, decimal Amount)> Rows(string screen) =>
        Regex.Matches(screen, @"^ +(\d+)\. (.*) \| .* \| (charge|payment) \| (\S+)$", RegexOptions.Multiline)
            .Select(m => (int.Parse(m.Groups[1].Value), m.Groups[2].Value, m.Groups[3].Value, Money(m.Groups[4].Value))).ToList();

    [Fact]
    public void J6_Detail_shows_details_rooms_accounts_and_notes_tabs()
    {
        // Open returns the screen after "row 1", so the detail page is read straight from it; the
        // star after a tab name marks the tab on show.
        var screen = Open("DEMO-1001");
        Assert.StartsWith("== BookingDetailPage", screen);
        Assert.Contains("Details*", screen);
        Assert.Equal("DEMO-1001", Value(screen, "Booking Ref"));
        Assert.NotEqual("", Value(screen, "Surname"));
        Assert.Matches(@"\d+\. .+\| Arrive: \d{4}-\d\d-\d\d", phone.Do("tap Rooms"));
        // Each account tab is checked only for its three totals, so any amounts pass.
        Assert.Equal(3, Balances(phone.Do("tap Guest Account")).Length);
        Assert.Equal(3, Balances(phone.Do("tap Agent Account")).Length);
        Assert.Contains("PublicEdit:", phone.Do("tap Public Notes"));
        Assert.Contains("OfficeEdit:", phone.Do("tap Office Notes"));
        Assert.Contains("TaskEdit:", phone.Do("tap Tasks"));
    }

    [Fact]
    public void J7_Each_kind_of_note_is_saved_and_shown_on_its_tab_and_on_reopening()
    {
        // Eight hex digits of a fresh GUID keep this run's note text apart from text left on the
        // same booking by earlier runs, so the checks on reopening cannot pass on stale notes.
        var tag = Guid.NewGuid().ToString("N")[..8];
        Open("DEMO-1002");
        foreach (var (tab, editor) in new[] { ("Public Notes", "PublicEdit"), ("Office Notes", "OfficeEdit"), ("Tasks", "TaskEdit") })
        {
            // The text typed is "<editor> <tag>", so each saved note also names the editor it went
            // into, and the quoted value on screen shows it back.
            var saved = phone.Do("tap " + tab, $"type {editor} {editor} {tag}", "tap Save");
            Assert.Contains(tab + "*", saved);
            Assert.Contains($"{editor}: \"{editor} {tag}\"", saved);
        }
        // Find reopens the booking from search without logging in again, so the checks below read
        // the stored notes, not what the editors last held.
        Find("DEMO-1002");
        Assert.Contains($"\"PublicEdit {tag}\"", phone.Do("tap Public Notes"));
        Assert.Contains($"\"OfficeEdit {tag}\"", phone.Do("tap Office Notes"));
        Assert.Contains($"\"TaskEdit {tag}\"", phone.Do("tap Tasks"));
    }

    [Fact]
    public void J8_Invoices_and_reservation_form_open_the_address_the_server_named()
    {
        Open("DEMO-1001");
        // The server picks the address; only its shape is fixed: https, a /mobileinvoices/ path,
        // and reservationform, guest or agent anywhere after it.
        Assert.Matches(@"! launcher https://\S+/mobileinvoices/\S*reservationform", phone.Do("tap Reservation Form"));
        Assert.Matches(@"! launcher https://\S+/mobileinvoices/\S*guest", phone.Do("tap Guest Account", "tap Invoice"));
        Assert.Matches(@"! launcher https://\S+/mobileinvoices/\S*agent", phone.Do("tap Agent Account", "tap Invoice"));

        // A booking that failed to load: the invoice request alerts instead of failing on the missing booking.
        phone.Do("tap Search", "type SearchText DEMO-1001", "tap SearchText");
        // The search ran while the server answered, so a result row exists; the steps given to
        // Unreachable open it and ask for the invoice, and the screen must carry the error alert
        // and no "crash".
        var screen = phone.Unreachable("row 1", "tap Guest Account", "tap Invoice");
        Assert.Contains("! alert \"Error\": iGEMS server error.", screen);
        Assert.DoesNotContain("crash", screen);
    }

    /// <summary>How many of today's audit rows the server holds for a booking (one per stored change).</summary>
    async Task<int> AuditRows(string id)
    {
        using var http = new HttpClient();
        // Posts a fixed audit request to the fixture's server and counts RecordID elements equal
        // to id; a reply holding two of them for 1004 gives 2. The id goes into the pattern as is,
        // and the tests pass digits only.
        var reply = await (await http.PostAsync(phone.ServerAddress + "audit",
            new StringContent("<audit><property hotel_id=\"DEMO\" ghid=\"1\" key=\"k\"/><request/></audit>"))).Content.ReadAsStringAsync();
        return Regex.Matches(reply, "<RecordID>" + id + "</RecordID>").Count;
    }

    [Fact]
    public async Task J9_Check_in_and_out_are_kept_and_opening_does_not_post_them_back()
    {
        var screen = Open("DEMO-1004");
        // Both switches are first turned on if they are off, so the test starts checked in and out
        // whatever an earlier run left.
        if (screen.Contains("SwitchIn: switch off")) phone.Do("toggle SwitchIn");
        if (screen.Contains("SwitchOut: switch off")) phone.Do("toggle SwitchOut");
        // The count is taken after that setup, so only changes made later can move it.
        var changes = await AuditRows("1004");

        // A check-out the server never got is reported and the switch is put back.
        screen = phone.Unreachable("toggle SwitchOut");
        Assert.Contains("! alert \"Error\": iGEMS server error.", screen);
        Assert.Contains("SwitchOut: switch on", screen);
        // Reopening twice shows that opening does not post the switch state back: if it did, the
        // count compared below would have grown.
        for (int i = 0; i < 2; i++)
        {
            screen = Find("DEMO-1004");
            Assert.Contains("SwitchIn: switch on", screen);
            Assert.Contains("SwitchOut: switch on", screen);
        }
        Assert.Equal(changes, await AuditRows("1004"));
        // With the server reachable, turning check-out off must stick after reopening; this leaves
        // it off, which the setup of the next run turns back on.
        phone.Do("toggle SwitchOut");
        Assert.Contains("SwitchOut: switch off", Find("DEMO-1004"));
    }

    [Fact]
    public void J10_Email_opens_the_composer_with_the_guests_addresses()
    {
        var screen = Open("DEMO-1003");
        // The Email value holds addresses split by ";", and the composer line must list them
        // joined by ", " and ending in ";", so "A;B" expects "! email to A, B;".
        var to = Value(screen, "Email").Split(';');
        Assert.Contains("! email to " + string.Join(", ", to) + ";", phone.Do("tap Email Guest"));

        // A booking that failed to load has no addresses: the composer opens empty.
        phone.Do("tap Search", "type SearchText DEMO-1003", "tap SearchText");
        screen = phone.Unreachable("row 1", "tap Email Guest");
        Assert.Contains("! email to ;", screen);
        Assert.DoesNotContain("crash", screen);
    }

    [Fact]
    public void J16_Search_by_name_and_ref_shows_the_count_and_opens_the_booking()
    {
        phone.LogIn();
        var screen = phone.Do("tap Search", "type SearchText smith", "tap SearchText");
        // Result rows are the lines that start with two spaces, a number and ". "; their count
        // must match the "N results" text.
        var rows = Regex.Matches(screen, @"^  \d+\. ", RegexOptions.Multiline).Count;
        Assert.True(rows > 0);
        Assert.Contains(rows + " results", screen);
        // A booking ref matches a single booking, and "row 1" on that result opens it.
        Assert.Contains("1 results", phone.Do("type SearchText DEMO-1003", "tap SearchText"));
        Assert.Equal("DEMO-1003", Value(phone.Do("row 1"), "Booking Ref"));
        // A name with a fresh GUID in it cannot match any guest, so the search must report zero
        // results.
        Assert.Contains("0 results", phone.Do("tap Search", "type SearchText no-such-guest-" + Guid.NewGuid(), "tap SearchText"));
    }

    [Fact]
    public void J17_Guest_and_agent_entries_are_added_edited_and_deleted_with_new_balances()
    {
        Open("DEMO-1003");
        var before = Balances(phone.Do("tap Guest Account"));
        // The description must be unique because Single below throws if it matches no row or more
        // than one.
        var desc = PhoneFixture.Unique("Taxi ");
        var screen = phone.Do("tap Add Entry", "type DescEdit " + desc, "type AmountEdit 30.00", "pick pickerDrCr CHARGE", "tap Save");
        Assert.Contains("Guest Account*", screen);
        // A 30.00 charge raises the charges total, Balances()[0], by exactly 30.
        Assert.Equal(before[0] + 30m, Balances(screen)[0]);
        var row = Rows(screen).Single(r => r.Desc == desc).Row;
        // After the edit the charge is 45.00 and no payment was added, so the balance, index 2,
        // must be the starting balance plus 45.
        screen = phone.Do($"row {row}", "type AmountEdit 45.00", "tap Save");
        Assert.Equal(before[2] + 45m, Balances(screen)[2]);
        screen = phone.Do($"row {row}", "tap Delete");
        Assert.DoesNotContain(desc, screen);
        // Deleting the entry must bring all three totals back to their starting values.
        Assert.Equal(before, Balances(screen));

        before = Balances(phone.Do("tap Agent Account"));
        // Picking an expense priced 25.00 with quantity 3 must fill the amount with 3 × 25.00 =
        // 75.00 before saving.
        screen = phone.Do("tap Add Entry", "pick pickerExpense Dinner @ 25.00", "type numericQuantity 3");
        Assert.Contains("AmountEdit: \"75.00\"", screen);
        screen = phone.Do("tap Save");
        Assert.Contains("Agent Account*", screen);
        Assert.Equal(before[0] + 75m, Balances(screen)[0]);
        // Last is used because other Dinner rows may already be listed, where Single would throw.
        row = Rows(screen).Last(r => r.Desc.StartsWith("Dinner")).Row;
        screen = phone.Do($"row {row}");
        Assert.Contains("EDIT EXPENSE", screen);
        Assert.Contains("pickerExpense: Dinner @ 25.00", screen);
        // Quantity 2 gives 2 × 25.00 = 50.00, so charges end at their starting total plus 50, not
        // plus 75.
        screen = phone.Do("type numericQuantity 2", "tap Save");
        Assert.Equal(before[0] + 50m, Balances(screen)[0]);
        row = Rows(screen).Last(r => r.Desc.StartsWith("Dinner")).Row;
        Assert.Equal(before, Balances(phone.Do($"row {row}", "tap Delete")));

        // Opened offline, the form has no entry to save: Save alerts and the form stays.
        phone.Do("offline");
        // The finally puts the fixture back online even when a step throws, so later tests are not
        // left offline.
        try { screen = phone.Do("tap Add Entry", "type DescEdit Tip", "type AmountEdit 5.00", "tap Save"); }
        finally { phone.Do("online"); }
        Assert.Contains("! alert \"Error\": The entry is not loaded.", screen);
        Assert.IsType<NewEntryPage>(phone.CurrentPage);
    }

    [Fact]
    public void Account_rows_are_labelled_charge_or_payment_and_balances_are_read_in_order()
    {
        Open("DEMO-1001");
        // No pickerDrCr pick is made, and the test expects this entry to come out labelled
        // payment.
        var screen = phone.Do("tap Guest Account", "tap Add Entry", "type DescEdit Refund check", "type AmountEdit 7.00", "tap Save");
        var rows = Rows(screen);
        var bal = Balances(screen);
        Assert.Contains(rows, r => r.Label == "payment" && r.Desc == "Refund check");
        Assert.Contains(rows, r => r.Label == "charge");
        // The charges total equals the sum of the charge rows, the payments total equals the sum
        // of the payment rows, and balance is charges minus payments; e.g. charges 120 and
        // payments 7 give 113.
        Assert.Equal(rows.Where(r => r.Label == "charge").Sum(r => r.Amount), bal[0]);
        Assert.Equal(rows.Where(r => r.Label == "payment").Sum(r => r.Amount), bal[1]);
        Assert.Equal(bal[0] - bal[1], bal[2]);
        // The refund entry is deleted, so the shared booking's totals are back where they started.
        phone.Do($"row {rows.Last(r => r.Desc == "Refund check").Row}", "tap Delete");
    }

    [Fact]
    public void Entry_form_requires_description_and_amount_and_id_0_rows_are_not_opened()
    {
        Open("DEMO-1001");
        var screen = phone.Do("tap Guest Account");
        // Tapping the Accommodation row must leave BookingDetailPage showing, since that row is
        // not opened for editing.
        var fixedRow = Rows(screen).First(r => r.Desc.StartsWith("Accommodation")).Row;
        Assert.IsType<BookingDetailPage>(phone.CurrentPage);
        phone.Do($"row {fixedRow}");
        Assert.IsType<BookingDetailPage>(phone.CurrentPage);

        // "type AmountEdit" with no text leaves the amount empty, so both required messages are
        // expected.
        screen = phone.Do("tap Add Entry", "type AmountEdit", "tap Save");
        Assert.Contains("Description required.", screen);
        Assert.Contains("Amount required.", screen);
        // Picking an expense fills the description, so its message goes; the amount is emptied
        // again, so "Amount required." stays and the form does not move on.
        screen = phone.Do("pick pickerExpense Laundry @ 8.00", "type AmountEdit", "tap Save");
        Assert.DoesNotContain("Description required.", screen);
        Assert.Contains("Amount required.", screen);
        Assert.IsType<NewEntryPage>(phone.CurrentPage);
    }

    [Fact]
    public void Staff_role_is_denied_account_entries()
    {
        // As staff, every way into an entry form, adding one or opening a row on either account,
        // must give a Denied alert and leave the detail page on show.
        Open("DEMO-1001", "staff");
        Assert.Contains("! alert \"Denied\"", phone.Do("tap Guest Account", "tap Add Entry"));
        Assert.Contains("! alert \"Denied\"", phone.Do("row 1"));
        Assert.Contains("! alert \"Denied\"", phone.Do("tap Agent Account", "tap Add Entry"));
        Assert.IsType<BookingDetailPage>(phone.CurrentPage);
    }
}
