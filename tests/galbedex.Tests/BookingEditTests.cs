// Jobs J11-J15: new and edited bookings, blocks and the availability calendar, driven as a user does; then
// the rules they rest on. Each test books on a random far date with a unique name, so others' data stays apart.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Maui;
using static galbedex.Tests.PhoneFixture;

namespace galbedex.Tests;

[Collection("phone")]
public class BookingEditTests
{
    readonly PhoneFixture phone;

    public BookingEditTests(PhoneFixture phone) => this.phone = phone;

    static string Ymd(DateTime d) => d.ToString("yyyy-MM-dd");

    /// <summary>
    /// Next's upper bound is exclusive, so the day is 400 to 3999 days ahead, far from the dates
    /// other tests and the demo data are likely to use.
    /// </summary>
    static DateTime Far() => DateTime.Today.AddDays(Random.Shared.Next(400, 4000));

    /// <summary>
    /// Fills the reservation form with a fixed forename and rate, departing nights days after
    /// arrival, and saves; the screen after saving comes back, and J12 reads the booking ref from
    /// it.
    /// </summary>
    string Book(string surname, DateTime arrive, int nights, string room = "Room 1", string type = "Double") =>
        phone.Do("tap New", "tap New Reservation", "type SurnameEdit " + surname, "type ForenameEdit Ann",
            "date pickerArrive " + Ymd(arrive), "date pickerDepart " + Ymd(arrive.AddDays(nights)),
            "pick RoomPicker " + room, "pick RoomTypePicker " + type, "type RateEdit 80", "tap Save Booking");

    /// <summary>
    /// The description goes into SurnameEdit; the from and to days are picked on the two date
    /// labels.
    /// </summary>
    string Block(string description, DateTime from, DateTime to, string room) =>
        phone.Do("tap New", "tap New Block", "type SurnameEdit " + description, "date ArriveLabel " + Ymd(from),
            "date DepartLabel " + Ymd(to), "pick RoomPicker " + room, "tap Save");

    string Calendar(DateTime day) => phone.Do("tap Calendar", "date pickerButton " + Ymd(day));

    // The calendar's grid lines: the date header, then one line of cells per room (Room 1, 2, 3, Family Suite).
    static string[] Grid(string screen)
    {
        // The header is the first line holding both " / " and " | "; it and the next four lines
        // come back, so indexes 1 to 4 are the rooms in order. If no line matches, FindIndex gives
        // -1 and Skip(-1) skips nothing, so the first five lines of the screen come back.
        var lines = screen.Split('\n');
        return lines.Skip(Array.FindIndex(lines, l => l.Contains(" / ") && l.Contains(" | "))).Take(5).ToArray();
    }

    // The column and span of the calendar's cell that shows text (0 is the rooms' column).
    (int Column, int Span) Cell(string text) => phone.Phone.Run(() =>
    {
        // The page's buttons are read inside Phone.Run, and Single fails the test unless exactly
        // one button shows text. Grid is written out in full because Grid here names this class's
        // own method.
        var cell = ((IVisualTreeElement)phone.CurrentPage).GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == text);
        return (Microsoft.Maui.Controls.Grid.GetColumn(cell), Microsoft.Maui.Controls.Grid.GetColumnSpan(cell));
    });

    [Fact]
    public void J11_new_reservation_opens_in_details_and_shows_in_calendar_counts_list_and_search()
    {
        phone.LogIn();
        var (name, day) = (Unique("Nu"), Far());
        var screen = phone.Do("tap New", "tap New Reservation", "pick StatusPicker Confirmed", "type SurnameEdit " + name,
            "type ForenameEdit Ann", "pick AgentPicker Sunshine Tours", "pick CountryPicker Germany",
            "date pickerArrive " + Ymd(day), "date pickerDepart " + Ymd(day.AddDays(2)), "pick RoomPicker Room 2",
            "pick RoomTypePicker Double");
        // The rate offered for Double Standard is read in whatever format the screen shows, and
        // picking that rate type must copy the same text into RateEdit.
        var rate = Regex.Match(screen, @"Double Standard: ([\d.,]+)").Groups[1].Value;
        Assert.Contains($"RateEdit: \"{rate}\"", phone.Do("pick RateTypePicker Double Standard: " + rate));

        screen = phone.Do("tap Save Booking");
        Assert.StartsWith("== BookingDetailPage", screen);
        foreach (var shown in new[] { "Surname: | " + name, "Status: | Confirmed", "Agent: | Sunshine Tours", "Country: | Germany" })
            Assert.Contains(shown, screen);
        Assert.Contains($"[{name}]", Grid(Calendar(day))[2]);

        screen = phone.Do("tap Home", "date pickerButton " + Ymd(day));
        // The arrivals count on the home page is itself a button; tapping its number must list the
        // new guest as "name, Ann".
        var arrivals = Regex.Match(screen, @"Arrivals \| \[(\d+)\]").Groups[1].Value;
        Assert.Contains(name + ", Ann", phone.Do("tap " + arrivals));
        screen = phone.Do("tap Search", "type SearchText " + name, "tap SearchText");
        Assert.Contains("1 results", screen);
        Assert.Contains(name + ", Ann", screen);

        // On a decimal-comma device the server's rate keeps its amount; an unreachable server's rates alert.
        phone.Do("tap New", "tap New Reservation", "date pickerArrive " + Ymd(day), "date pickerDepart " + Ymd(day.AddDays(2)));
        // DefaultThreadCurrentCulture applies to threads that have not set their own culture; the
        // finally clears it so later tests keep the default culture.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
        try { screen = phone.Do("pick RoomPicker Room 2", "pick RateTypePicker Double Standard: " + rate); }
        finally { CultureInfo.DefaultThreadCurrentCulture = null; }
        // The expected rate is the invariant text reformatted as de-DE N2, so 1234.5 must show as
        // "1.234,50"; a rate read with the wrong separator would show a different amount.
        Assert.Contains($"RateEdit: \"{decimal.Parse(rate, CultureInfo.InvariantCulture).ToString("N2", new CultureInfo("de-DE"))}\"", screen);
        screen = phone.Unreachable("pick RoomPicker Room 3");
        Assert.Contains("! alert \"Error\": iGEMS server error.", screen);
        Assert.DoesNotContain("crash", screen);
    }

    [Fact]
    public void J12_editing_a_booked_room_and_adding_a_room_change_the_same_booking()
    {
        phone.LogIn();
        var (name, day) = (Unique("Ed"), Far());
        // The ref from the saved booking is kept so the search at the end can prove that both
        // saves changed this same booking.
        var reference = Regex.Match(Book(name, day, 2), @"Booking Ref: \| (\S+)").Groups[1].Value;

        var screen = phone.Do("tap Rooms", "row 1");
        Assert.Contains("EDIT BOOKING", screen);
        Assert.Contains("RoomPicker: Room 1", screen);
        // The rate is typed with a thousands comma, and the Rooms line must show it as 1,234.50
        // along with the new room and the extra night.
        phone.Do("pick RoomPicker Room 3", "date pickerDepart " + Ymd(day.AddDays(3)), "type RateEdit 1,234.50", "tap Save Booking");
        Assert.Contains($"Room 3   |   Double | Arrive: {Ymd(day)}   |   Depart: {Ymd(day.AddDays(3))} | Rate: 1,234.50", phone.Do("tap Rooms"));

        screen = phone.Do("tap Add Room");
        Assert.Contains("ADD BOOKED ROOM", screen);
        // The added room carries the booking's surname in a field that cannot be edited.
        Assert.Contains($"SurnameEdit: \"{name}\" (disabled)", screen);
        phone.Do("pick RoomPicker Family Suite", "pick RoomTypePicker Family", "type RateEdit 120", "tap Save Booking");
        screen = phone.Do("tap Rooms");
        Assert.Contains("(2 rows)", screen);
        Assert.Contains("Family Suite   |   Family", screen);

        // Both saves changed the booking itself: still one booking under its first reference.
        screen = phone.Do("tap Search", "type SearchText " + name, "tap SearchText");
        Assert.Contains("1 results", screen);
        Assert.Contains(reference, screen);

        // With the server unreachable the room's editor alerts rather than opening blank without a word.
        phone.Do("row 1", "tap Rooms");
        screen = phone.Unreachable("row 1");
        Assert.Contains("! alert \"Error\": iGEMS server error.", screen);
        Assert.Contains("EDIT BOOKING", screen);
    }

    [Fact]
    public void J13_new_block_shows_in_the_calendar()
    {
        phone.LogIn();
        var (text, day) = (Unique("Bl"), Far());
        Assert.StartsWith("== AvailabilityPage", Block(text, day, day.AddDays(1), "Room 3"));
        Assert.Contains($"[{text}]", Grid(Calendar(day))[3]);
    }

    [Fact]
    public void J14_a_block_is_changed_from_the_calendar_and_deleted_from_the_audit_trail_after_confirming()
    {
        phone.LogIn();
        var (text, changed, day) = (Unique("Bx"), Unique("By"), Far());
        // From and to are the same day, so the block covers one day in Room 2.
        Block(text, day, day, "Room 2");
        Calendar(day);
        var screen = phone.Do("tap " + text);
        Assert.Contains("EDIT BLOCK", screen);
        Assert.Contains("[Delete]", screen);
        phone.Do("type SurnameEdit " + changed, "date DepartLabel " + Ymd(day.AddDays(1)), "pick RoomPicker Room 1", "tap Save");
        var grid = Grid(Calendar(day));
        Assert.Contains($"[{changed}]", grid[1]);
        Assert.DoesNotContain(text, string.Join("\n", grid));

        // The audit list is opened for today, the day the change was made, not the block's far
        // date.
        screen = phone.Do("tap Home", "tap Audit", "date pickerButton " + Ymd(DateTime.Today));
        // Takes the number of the audit line for this block's "Block modified" entry; opening that
        // row must show the changed values on the block form.
        var row = Regex.Match(screen, @"(\d+)\. [^\n]*\| " + changed + @" \| Block modified").Groups[1].Value;
        screen = phone.Do("row " + row);
        Assert.Contains($"SurnameEdit: \"{changed}\"", screen);
        Assert.Contains($"DepartLabel: date {Ymd(day.AddDays(1))}", screen);

        // The answer is given before the tap that asks the question: No keeps NewBlockPage, and
        // Yes deletes the block and goes back to the availability page.
        phone.Do("answer No");
        Assert.Contains("the Block? [Yes] [No] -> No\n== NewBlockPage", phone.Do("tap Delete"));
        phone.Do("answer Yes");
        Assert.Contains("[No] -> Yes\n== AvailabilityPage", phone.Do("tap Delete"));
        Assert.DoesNotContain(changed, Calendar(day));
    }

    [Fact]
    public void J15_calendar_moves_by_date_and_buttons_and_taps_open_the_booking_the_popup_and_a_new_booking()
    {
        phone.LogIn();
        var (name, day) = (Unique("Ca"), Far());
        Book(name, day, 2);
        // The first part of the header line ends with the first date shown, in dd MMM yyyy form.
        string First(string screen) => Grid(screen)[0].Split(" | ")[0];
        var grid = Grid(Calendar(day));
        Assert.Equal(19, grid[0].Split(" | ").Length);
        Assert.EndsWith(day.ToString("dd MMM yyyy"), First(phone.Screen));
        // The offsets add up from day: +7 gives day+7, then -30 gives day-23, -7 gives day-30, +30
        // gives day again, and Button#1 must leave day first.
        foreach (var (button, offset) in new[] { ("+7", 7), ("-30", -23), ("-7", -30), ("+30", 0), ("Button#1", 0) })
            Assert.EndsWith(day.AddDays(offset).ToString("dd MMM yyyy"), First(phone.Do("tap " + button)));
        Assert.EndsWith(DateTime.Today.ToString("dd MMM yyyy"), First(phone.Do("tap Today")));

        Calendar(day);
        // Tapping the booking's cell opens its detail on the Rooms tab.
        Assert.Contains("tabs: Details | Rooms*", phone.Do("tap " + name));
        phone.Do("back");
        // The first unnamed cell button on Room 3's line, shown as [#Button#N], is an empty cell;
        // its name is kept so it can be tapped again.
        var empty = Regex.Match(Grid(phone.Screen)[3], @"\[#(Button#\d+)\]").Groups[1].Value;
        Assert.Contains("popup:\n  [New Booking]\n  [New Block]", phone.Do("tap " + empty));
        var screen = phone.Do("tap New Block");
        // New Block from the popup takes its room and start date from the cell that was tapped.
        Assert.Contains("RoomPicker: Room 3", screen);
        Assert.Contains("ArriveLabel: date " + Ymd(day), screen);

        // The popup's booking page is titled from its own mode, and saves a new booking.
        screen = phone.Do("back", "tap " + empty, "tap New Booking");
        Assert.Contains("NEW BOOKING", screen);
        Assert.Contains("RoomPicker: Room 3", screen);
        Assert.Contains("pickerArrive: date " + Ymd(day), screen);
        var other = Unique("Po");
        screen = phone.Do("type SurnameEdit " + other, "type ForenameEdit Bo", "pick RoomTypePicker Double", "type RateEdit 70", "tap Save Booking");
        Assert.Contains("Surname: | " + other, screen);
        Assert.Contains($"[{other}]", Grid(Calendar(day))[3]);

        // Saturday and Sunday are the shaded dates.
        var shaded = phone.Phone.Run(() => ((IVisualTreeElement)phone.CurrentPage).GetVisualTreeDescendants().OfType<Label>()
            .Where(l => Microsoft.Maui.Graphics.Color.FromRgba("#454545").Equals(l.BackgroundColor)).Select(l => l.Text[..3]).Distinct().Order());
        Assert.Equal(new[] { "Sat", "Sun" }, shaded);
    }

    [Fact]
    public void Booking_form_checks_names_dates_room_type_rate_and_discount_and_rates_need_a_room_first()
    {
        phone.LogIn();
        // Departure is set to today with no arrival picked, and rate and discount are emptied, so
        // every check fails at once.
        phone.Do("tap New", "tap New Reservation", "date pickerDepart " + Ymd(DateTime.Today), "type RateEdit ", "type DiscountEdit ");
        var alert = phone.Do("tap Save Booking");
        Assert.Contains("! alert \"Input Error\": Surname required. / Firstname required. / Arrive must be before Departure. / "
            + "Select a Room. / Select a Room Type. / Enter a Rate. / Enter a Discount.", alert);
        // The first line that is not an alert must still be NewBookingPage, so the failed save
        // stays on the form.
        Assert.StartsWith("== NewBookingPage", alert.Split('\n').First(l => !l.StartsWith('!')));

        // Picking a rate type before a room alerts, and the picker is reported closed without a
        // choice.
        alert = phone.Do("pick RateTypePicker -select-");
        Assert.Contains("Input Error\": Select a room. / Arrive must be before Departure.", alert);
        Assert.Contains("RateTypePicker closed before a choice was made", alert);

        // Each check stands alone: with the rest filled in, only the unchosen room type is reported.
        alert = phone.Do("type SurnameEdit Kay", "type ForenameEdit Lu", "date pickerDepart " + Ymd(DateTime.Today.AddDays(1)),
            "pick RoomPicker Room 1", "type RateEdit 50", "type DiscountEdit 0", "tap Save Booking");
        Assert.Contains("\"Input Error\": Select a Room Type. [OK]", alert);
    }

    [Fact]
    public void Block_form_checks_description_dates_and_room()
    {
        phone.LogIn();
        var screen = phone.Do("tap New", "tap New Block");
        Assert.DoesNotContain("[Delete]", screen);
        // A blank description counts as missing, and a from date two days ahead lies after the to
        // date.
        var alert = phone.Do("type SurnameEdit  ", "date ArriveLabel " + Ymd(DateTime.Today.AddDays(2)), "tap Save");
        Assert.Contains("\"Input Error\": Enter a Description. / From date cannot be after To date. / Select a Room. [OK]", alert);
        Assert.StartsWith("== NewBlockPage", phone.Screen);
    }

    [Fact]
    public void Status_texts_are_sent_as_the_numbers_the_server_shows_back()
    {
        phone.LogIn();
        // A new booking shows Provisional; each status picked in the editor must come back by name
        // after saving, ending at Provisional again.
        Assert.Contains("Status: | Provisional", Book(Unique("St"), Far(), 1));
        foreach (var status in new[] { "Confirmed", "Cancelled", "Wait Listed", "Quote", "Provisional" })
            Assert.Contains("Status: | " + status, phone.Do("tap Rooms", "row 1", "pick StatusPicker " + status, "tap Save Booking"));
    }

    [Fact]
    public void Calendar_draws_an_entry_from_its_first_night_over_its_nights_and_a_stay_begun_earlier_from_the_first_day()
    {
        phone.LogIn();
        var (name, text, day) = (Unique("Sp"), Unique("Bs"), Far());
        Book(name, day, 3);
        Block(text, day.AddDays(1), day.AddDays(1), "Room 2");
        // Seen from two days before arrival, column 3 is the arrival day (column 0 holds the
        // rooms), so the 3-night stay spans columns 3 to 5 and the block on day+1 sits in column
        // 4.
        Calendar(day.AddDays(-2));
        Assert.Equal((3, 3), Cell(name));
        Assert.Equal((4, 1), Cell(text));
        Calendar(day.AddDays(1));
        // Seen from day+1, the stay that began earlier starts in column 1 with its 2 remaining
        // nights.
        Assert.Equal((1, 2), Cell(name));
        Assert.Equal((1, 1), Cell(text));
    }

    [Fact]
    public void Staff_may_not_start_or_change_bookings_and_blocks_and_advanced_staff_gets_only_the_calendar_popup()
    {
        phone.LogIn();
        var (name, day) = (Unique("Ro"), Far());
        Book(name, day, 1);

        // As staff, both New items are disabled, an empty calendar cell gives Denied without a
        // popup, and the booking opens with its room rows and Add Room denied.
        phone.LogIn("staff");
        Assert.Contains("[New Reservation] (disabled)\n[New Block] (disabled)", phone.Do("tap New"));
        Assert.Contains("! \"New Block\" is disabled", phone.Do("tap New Block"));
        var empty = Regex.Match(Grid(Calendar(day))[2], @"\[#(Button#\d+)\]").Groups[1].Value;
        Assert.Contains("\"Denied\": You do not have permission.", phone.Do("tap " + empty));
        Assert.DoesNotContain("popup:", phone.Screen);
        Assert.Contains("Rooms*", phone.Do("tap " + name));
        Assert.Contains("\"Denied\": This option is not permitted.", phone.Do("row 1"));
        Assert.Contains("\"Denied\": This option is not permitted.", phone.Do("tap Add Room"));

        // Senior still cannot start a reservation, but tapping the same empty cell now opens the
        // popup.
        phone.LogIn("senior");
        Assert.Contains("[New Reservation] (disabled)", phone.Do("tap New"));
        Assert.Contains("popup:", phone.Do("tap Calendar", "date pickerButton " + Ymd(day), "tap " + empty));
    }
}
