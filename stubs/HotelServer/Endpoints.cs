// Stand-in for the hotel property-management server (which can't be had): answers the client's
// protocol from in-memory state. This file holds one handler per endpoint of shared/protocol.md:
// each reads the request XML the client builds and returns the data elements of the reply (null
// refuses, which the host sends as <success>false</success>).
using System.Globalization;
using System.Xml.Linq;

namespace HotelServer;

/// <summary>A parsed request: its root element and its &lt;property .../&gt; element.</summary>
public sealed class Request
{
    public XElement Root;
    public XElement Property;

    public string Attr(string name) => (string)Property?.Attribute(name);
    public string Val(string name) => Root.Element(name)?.Value.Trim();
    public string Req(string name) => (string)Root.Element("request")?.Attribute(name);
    public string User => Attr("user") ?? "";
    public int Ghid => Endpoints.Int(Attr("ghid")) ?? 0;
}

public static class Endpoints
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public delegate List<XElement> Handler(HotelState s, Request r);

    /// <summary>Endpoint name -> handler. Every one but mobileproperties and getversion needs the
    /// seeded property code in hotel_id.</summary>
    public static readonly Dictionary<string, Handler> All = new(StringComparer.OrdinalIgnoreCase)
    {
        ["mobileproperties"] = PropertyList,
        ["mobiledata"] = PropertyData,
        ["staticdata"] = StaticData,
        ["getversion"] = Version,
        ["home"] = Home,
        ["list"] = BookingsList,
        ["search"] = Search,
        ["booking"] = BookingReply,
        ["mobilenotes"] = Notes,
        ["checkedinout"] = CheckedInOut,
        ["mobileinvoice"] = Invoice,
        ["mobilenewbooking"] = SaveBooking,
        ["rates"] = RoomRates,
        ["mobilenewblock"] = SaveBlock,
        ["deleteblock"] = DeleteBlock,
        ["availability"] = Availability,
        ["audit"] = Audit,
        ["bookingssummary"] = Summary,
        ["occupancy"] = Occupancy,
        ["ratesview"] = RatesView,
        ["rateupdate"] = RateUpdate,
        ["singleentry"] = Entry,
        ["statemententry"] = StatementEntry,
        ["expensedata"] = ExpenseData,
    };

    public static bool NeedsCode(string endpoint) =>
        !endpoint.Equals("mobileproperties", StringComparison.OrdinalIgnoreCase) &&
        !endpoint.Equals("getversion", StringComparison.OrdinalIgnoreCase);

    // ------------------------------------------------------------------ value parsing

    public static int? Int(string s) =>
        decimal.TryParse(s?.Trim(), NumberStyles.Number, Inv, out var d) && d == Math.Floor(d) ? (int)d : null;

    static int IntOr0(string s) => string.IsNullOrWhiteSpace(s) ? 0 : Int(s) ?? 0;

    static decimal? Dec(string s) =>
        decimal.TryParse(s?.Trim(), NumberStyles.Number, Inv, out var d) ? d : null;

    static DateTime? Date(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return null;
        if (DateTime.TryParseExact(s.Trim(), "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d)) return d;
        return DateTime.TryParse(s.Trim(), Inv, DateTimeStyles.None, out d) ? d.Date : null;
    }

    static bool Bool(string s) => (s ?? "").Trim().ToLowerInvariant() is "true" or "yes" or "1" or "on";

    static string TF(bool b) => b ? "True" : "False";

    static XElement E(string name, object content) => new(name, content ?? "");

    // ------------------------------------------------------------------ 1-5: login, setup, counts

    static List<XElement> PropertyList(HotelState s, Request r)
    {
        var user = s.IsCode(r.Attr("hotel_id")) ? s.FindUser(r.Attr("username")) : null;
        if (user == null)
            return [new XElement("user", E("authorised", "false"), E("roleid", ""))];
        var day = Date(r.Attr("viewdate")) ?? DateTime.Today;
        var reply = new List<XElement> { new XElement("user", E("authorised", "true"), E("roleid", user.Role)) };
        foreach (var p in s.Properties)
            reply.Add(new XElement("Property", E("GuestHouse", p.Name), E("ID", p.Id), E("counts", s.Counts(p.Id, day))));
        return reply;
    }

    static List<XElement> PropertyData(HotelState s, Request r)
    {
        var p = s.Property(r.Ghid);
        var reply = new List<XElement>();
        if (p == null) return reply;
        reply.AddRange(p.Rooms.Select(m => new XElement("Rooms", E("RoomName", m.Name))));
        reply.AddRange(p.RoomTypes.Select(t => new XElement("RoomTypes", E("RoomType", t))));
        reply.AddRange(p.Plans.Select(pl => new XElement("RatePlans", E("rate_type_name", pl.Name))));
        return reply;
    }

    static List<XElement> StaticData(HotelState s, Request r)
    {
        var reply = new List<XElement>();
        reply.AddRange(s.Statuses.Select(st => new XElement("States", E("State", st.Name))));
        reply.AddRange(s.Agents.Select(a => new XElement("Agents", E("AgentName", a.Name))));
        reply.AddRange(s.Countries.Select(c => new XElement("Countries", E("Country", c))));
        return reply;
    }

    static List<XElement> Version(HotelState s, Request r) => [E("currversion", s.Version)];

    static List<XElement> Home(HotelState s, Request r) =>
        [E("counts", s.Counts(r.Ghid, Date(r.Req("statusdate")) ?? DateTime.Today))];

    // ------------------------------------------------------------------ 6-7: lists and search

    static List<XElement> BookingsList(HotelState s, Request r)
    {
        var day = Date(r.Req("statusdate")) ?? DateTime.Today;
        var kind = Int(r.Req("status")) ?? 0;
        return s.List(r.Ghid, day, kind).Select(b => new XElement("BookingsList",
            E("ID", b.Id), E("Surname", b.Surname), E("Firstname", b.Firstname), E("BookingRef", b.Ref),
            E("Arrive", HotelState.Display(b.Arrive)), E("Depart", HotelState.Display(b.Depart)),
            E("status", s.StatusText(b.Status)))).ToList();
    }

    static List<XElement> Search(HotelState s, Request r)
    {
        var text = r.Val("request") ?? "";
        bool Has(string v) => (v ?? "").Contains(text, StringComparison.OrdinalIgnoreCase);
        var found = s.Bookings
            .Where(b => b.PropertyId == r.Ghid && !b.IsBlock)
            .Where(b => Has(b.Surname) || Has(b.Firstname) || Has(b.Ref) || Has(b.TheirRef) || Has(b.Firstname + " " + b.Surname))
            .OrderBy(b => b.Arrive).ThenBy(b => b.Surname).ToList();
        var reply = new List<XElement> { new XElement("recordcount", E("total", found.Count)) };
        reply.AddRange(found.Select(b => new XElement("SearchResults",
            E("ID", b.Id), E("Surname", b.Surname), E("Firstname", b.Firstname), E("BookingRef", b.Ref),
            E("Arrive", HotelState.Ymd(b.Arrive) + "T00:00:00Z"), E("Depart", HotelState.Ymd(b.Depart) + "T00:00:00Z"),
            E("status", s.StatusText(b.Status)))));
        return reply;
    }

    // ------------------------------------------------------------------ 8-11: one booking

    static List<XElement> BookingReply(HotelState s, Request r)
    {
        var b = s.FindBooking(Int(r.Val("bookingid")) ?? 0);
        if (b == null) return null;
        var reply = new List<XElement>
        {
            new XElement("BookingDetails",
                E("Surname", b.Surname), E("Firstname", b.Firstname), E("AgentName", b.Agent), E("Country", b.Country),
                E("email", b.Email), E("tel", b.Tel), E("cell", b.Cell), E("BookingRef", b.Ref), E("TheirRef", b.TheirRef),
                E("status", s.StatusText(b.Status)), E("Notes", b.Notes), E("OfficeNotes", b.OfficeNotes), E("MemoInfo", b.Memo),
                E("Discount", b.Discount.ToString("0.##", Inv)), E("CheckedIn", TF(b.CheckedIn)), E("CheckedOut", TF(b.CheckedOut)),
                E("GuestHouse", s.Property(b.PropertyId)?.Name)),
        };
        reply.AddRange(b.Rooms.Select(m => new XElement("BookedRooms",
            E("ID", m.Id), E("Room", m.Room.Name), E("RoomType", m.RoomType),
            E("RoomArrive", HotelState.Ymd(m.Arrive)), E("RoomDepart", HotelState.Ymd(m.Depart)),
            E("Rate", HotelState.Money(m.Rate)), E("adults", m.Adults), E("children", m.Children), E("infants", m.Infants))));
        foreach (var (rowName, balName, agent) in new[] { ("GuestEntry", "guestbalances", false), ("AgentEntry", "agentbalances", true) })
        {
            reply.AddRange(s.Account(b, agent).Select(a => new XElement(rowName,
                E("EntryDate", HotelState.Display(a.Date)), E("Description", a.Description),
                E("Charge", a.IsCharge ? HotelState.Money(a.Amount) : ""), E("Payment", a.IsCharge ? "" : HotelState.Money(a.Amount)),
                E("EntryId", a.EntryId), E("EntryType", a.EntryType))));
            var (c, p, bal) = s.Balances(b, agent);
            // Read by position: charges, payments, balance.
            reply.Add(new XElement(balName, new XAttribute("c", HotelState.Money(c)), new XAttribute("p", HotelState.Money(p)), new XAttribute("b", HotelState.Money(bal))));
        }
        return reply;
    }

    static List<XElement> Notes(HotelState s, Request r)
    {
        var b = s.FindBooking(Int(r.Val("prevref")) ?? 0);
        if (b == null) return null;
        var note = r.Root.Elements().FirstOrDefault(e => e.Name.LocalName is "publicnote" or "officenote" or "officetask");
        if (note == null) return null;
        switch (note.Name.LocalName)
        {
            case "publicnote": b.Notes = note.Value; s.AddAudit(r.User, b, "Public notes updated"); break;
            case "officenote": b.OfficeNotes = note.Value; s.AddAudit(r.User, b, "Office notes updated"); break;
            default: b.Memo = note.Value; s.AddAudit(r.User, b, "Tasks updated"); break;
        }
        return [];
    }

    static List<XElement> CheckedInOut(HotelState s, Request r)
    {
        var b = s.FindBooking(Int(r.Attr("resid")) ?? 0);
        if (b == null) return null;
        bool cin = Bool(r.Attr("checkedin")), cout = Bool(r.Attr("checkedout"));
        if (cin != b.CheckedIn) s.AddAudit(r.User, b, cin ? "Checked in" : "Check-in undone");
        if (cout != b.CheckedOut) s.AddAudit(r.User, b, cout ? "Checked out" : "Check-out undone");
        b.CheckedIn = cin;
        b.CheckedOut = cout;
        return [];
    }

    static List<XElement> Invoice(HotelState s, Request r)
    {
        var b = s.FindBooking(Int(r.Val("resid")) ?? 0);
        var type = (r.Val("invoicetype") ?? "").ToLowerInvariant();
        if (b == null || b.IsBlock || type is not ("guest" or "agent" or "reservationform")) return null;
        // A plain name (no spaces or reserved characters) so the client's
        // new Uri(".../mobileinvoices/" + name) is a valid address; ".pdf" is what InvoicePage opens.
        return [E("invoicename", "INV-" + b.Id.ToString(Inv) + "-" + type + ".pdf")];
    }

    // ------------------------------------------------------------------ 12-15: saves

    static List<XElement> SaveBooking(HotelState s, Request r)
    {
        var type = (r.Val("bookingtype") ?? "").ToLowerInvariant();
        var prop = s.Property(r.Ghid);
        var roomEl = r.Root.Element("room");
        var people = r.Root.Element("people");
        var room = s.FindRoom(prop, (string)roomEl?.Attribute("room_id"));
        var status = Int(r.Val("status"));
        var arrive = Date(r.Val("arrive"));
        var depart = Date(r.Val("depart"));
        var rate = Dec((string)roomEl?.Attribute("rate"));
        var discount = string.IsNullOrWhiteSpace(r.Val("discount")) ? 0 : Dec(r.Val("discount"));
        var surname = r.Val("surname") ?? "";
        if (prop == null || room == null || status == null || !s.IsStatus(status.Value) || arrive == null || depart == null
            || depart <= arrive || rate == null || rate < 0 || discount == null || surname == "")
            return null;

        Booking b;
        BookedRoom booked = null;
        if (type == "new")
        {
            b = new Booking { Id = s.NewBookingId(), PropertyId = prop.Id, Entered = DateTime.Today };
            b.Ref = s.MakeRef(b.Id);
        }
        else if (type is "modified" or "add")
        {
            b = s.FindBooking(Int(r.Val("prevref")) ?? 0);
            if (b == null || b.IsBlock || b.PropertyId != prop.Id) return null;
            var grid = Int(r.Val("guestroomid")) ?? 0;
            if (type == "modified" && grid != 0)
            {
                booked = b.Rooms.FirstOrDefault(m => m.Id == grid);
                if (booked == null) return null;
            }
        }
        else return null;

        var roomType = prop.RoomTypes.FirstOrDefault(t => string.Equals(t, ((string)roomEl.Attribute("room_type"))?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? room.Type;
        if (type != "modified" || booked != null)
        {
            if (booked == null)
            {
                booked = new BookedRoom { Id = s.NewRoomId() };
                b.Rooms.Add(booked);
            }
            booked.Room = room;
            booked.RoomType = roomType;
            booked.Arrive = arrive.Value;
            booked.Depart = depart.Value;
            booked.Rate = rate.Value;
            booked.Adults = IntOr0((string)people?.Attribute("adults"));
            booked.Children = IntOr0((string)people?.Attribute("children"));
            booked.Infants = IntOr0((string)people?.Attribute("infants"));
        }
        if (type != "add")
        {
            b.Status = status.Value;
            b.Surname = surname;
            b.Firstname = r.Val("forename") ?? "";
            b.Tel = r.Val("telephone") ?? "";
            b.Cell = r.Val("mobile") ?? "";
            b.Email = r.Val("email") ?? "";
            b.Country = r.Val("country") ?? "";
            b.Agent = r.Val("agent") ?? "";
            b.Discount = discount.Value;
        }
        if (type == "new") s.Bookings.Add(b);
        s.AddAudit(r.User, b, type switch
        {
            "new" => "New booking, " + room.Name,
            "add" => "Room added, " + room.Name,
            _ => "Booking modified",
        });
        return [E("bookingid", b.Id)];
    }

    static List<XElement> RoomRates(HotelState s, Request r)
    {
        var prop = s.Property(r.Ghid);
        var room = s.FindRoom(prop, r.Req("RoomName"));
        var from = Date(r.Req("FromDate")) ?? DateTime.Today;
        var to = Date(r.Req("ToDate")) ?? from.AddDays(1);
        return (prop?.Plans ?? new List<RatePlan>()).Select(pl =>
        {
            var rate = s.RoomRate(pl, room, from, to);
            return new XElement("rates", E("rate", pl.Name + ": " + (rate == null ? "No Rate" : HotelState.Money(rate.Value))));
        }).ToList();
    }

    static List<XElement> SaveBlock(HotelState s, Request r)
    {
        var type = (r.Val("bookingtype") ?? "").ToLowerInvariant();
        var prop = s.Property(r.Ghid);
        var room = s.FindRoom(prop, (string)r.Root.Element("room")?.Attribute("room_id"));
        var arrive = Date(r.Val("arrive"));
        var depart = Date(r.Val("depart"));
        var description = r.Val("surname") ?? "";
        if (prop == null || room == null || arrive == null || depart == null || depart <= arrive || description == "")
            return null;

        Booking b;
        if (type == "new")
        {
            b = new Booking { Id = s.NewBookingId(), PropertyId = prop.Id, IsBlock = true, Status = HotelState.BlockStatus, Entered = DateTime.Today };
            b.Rooms.Add(new BookedRoom { Id = s.NewRoomId() });
        }
        else if (type == "modified")
        {
            b = s.FindBooking(Int(r.Val("prevref")) ?? 0);
            if (b == null || !b.IsBlock || b.PropertyId != prop.Id) return null;
        }
        else return null;

        b.Surname = description;
        var booked = b.Rooms[0];
        booked.Room = room;
        booked.RoomType = room.Type;
        booked.Arrive = arrive.Value;
        booked.Depart = depart.Value;
        if (type == "new") s.Bookings.Add(b);
        s.AddAudit(r.User, b, (type == "new" ? "New block, " : "Block modified, ") + room.Name);
        return [];
    }

    static List<XElement> DeleteBlock(HotelState s, Request r)
    {
        var b = s.FindBooking(Int(r.Req("deleteid")) ?? 0);
        if (b == null || !b.IsBlock) return null;
        s.Bookings.Remove(b);
        s.AddAudit(r.User, b, "Block deleted, " + b.Rooms[0].Room.Name);
        return [];
    }

    // ------------------------------------------------------------------ 16-19: calendar and reports

    static List<XElement> Availability(HotelState s, Request r)
    {
        var prop = s.Property(r.Ghid);
        var reply = new List<XElement>();
        if (prop == null) return reply;
        var from = Date(r.Req("fromdate")) ?? DateTime.Today;
        var to = Date(r.Req("todate")) ?? from.AddDays(20);
        reply.AddRange(prop.Rooms.Select(m => new XElement("RoomResources", E("ID", m.Id), E("RoomName", m.Name), E("RoomColour", m.Colour))));
        foreach (var b in s.Bookings.Where(b => b.PropertyId == prop.Id && HotelState.Holds(b)))
            foreach (var m in b.Rooms.Where(m => m.Arrive <= to && m.Depart > from).OrderBy(m => m.Arrive))
                reply.Add(new XElement("Bookings",
                    E("resID", b.Id), E("roomID", m.Room.Id), E("Surname", b.Surname),
                    E("Status", b.IsBlock ? HotelState.BlockStatus : b.Status),
                    // The calendar draws an entry only in the column of its In date, so a stay that
                    // began before the window starts at the window's first day.
                    E("In", HotelState.Ymd(m.Arrive < from ? from : m.Arrive)), E("Out", HotelState.Ymd(m.Depart))));
        return reply;
    }

    static List<XElement> Audit(HotelState s, Request r)
    {
        var day = Date(r.Req("AuditDate")) ?? DateTime.Today;
        return s.Audit.Where(a => a.PropertyId == r.Ghid && a.When.Date == day).Select(a => new XElement("AuditResults",
            E("UserID", a.User), E("AuditDate", HotelState.Display(a.When)), E("AuditTime", a.When.ToString("HH:mm:ss", Inv)),
            E("AuditDescription", a.Description), E("RecordID", a.RecordId), E("BookingRef", a.Ref), E("Surname", a.Surname),
            E("Status", a.Status))).ToList();
    }

    static List<XElement> Summary(HotelState s, Request r)
    {
        var day = Date(r.Req("ReportDate")) ?? DateTime.Today;
        var month = new DateTime(day.Year, day.Month, 1);
        var prop = s.Property(r.Ghid);
        var reply = new List<XElement>();
        if (prop == null) return reply;
        int tDays = 0;
        decimal tGross = 0, tDisc = 0, tComm = 0, tNet = 0, tExp = 0, tLevy = 0, tPaid = 0, tBal = 0;
        foreach (var b in s.ActiveBookings(prop.Id).Where(b => b.Arrive >= month && b.Arrive < month.AddMonths(1)).OrderBy(b => b.Arrive).ThenBy(b => b.Id))
        {
            int days = b.Rooms.Sum(m => m.Nights);
            decimal gross = b.Rooms.Sum(HotelState.Gross);
            decimal net0 = b.Rooms.Sum(m => HotelState.Accommodation(b, m));
            decimal disc = gross - net0;
            decimal commission = s.AgentOf(b)?.Commission ?? 0;
            decimal comm = Math.Round(net0 * commission / 100m, 2);
            decimal net = net0 - comm;
            decimal exp = b.Entries.Where(e => e.Type == 2 && e.IsCharge).Sum(e => e.Amount);
            decimal levy = days * prop.LevyPerNight;
            var (_, gp, gb) = s.Balances(b, false);
            var (_, ap, ab) = s.Balances(b, true);
            reply.Add(new XElement("Booking",
                E("ID", b.Id), E("Arrive", HotelState.Display(b.Arrive)), E("Depart", HotelState.Display(b.Depart)),
                E("Entrydate", HotelState.Display(b.Entered)), E("BookingRef", b.Ref), E("Surname", b.Surname),
                E("AgentName", b.Agent), E("Commission", commission.ToString("0.##", Inv)), E("Discount", b.Discount.ToString("0.##", Inv)),
                E("Rooms", b.Rooms.Count), E("Days", days), E("Rate", HotelState.Money(days == 0 ? 0 : Math.Round(gross / days, 2))),
                E("Gross", HotelState.Money(gross)), E("Disc", HotelState.Money(disc)), E("Comm", HotelState.Money(comm)),
                E("Net", HotelState.Money(net)), E("Expenses", HotelState.Money(exp)), E("tourism_levy", HotelState.Money(levy)),
                E("Paid", HotelState.Money(gp + ap)), E("Balance", HotelState.Money(gb + ab))));
            tDays += days; tGross += gross; tDisc += disc; tComm += comm; tNet += net; tExp += exp; tLevy += levy; tPaid += gp + ap; tBal += gb + ab;
        }
        if (reply.Count > 0)
            reply.Add(new XElement("Totals",
                new XAttribute("days", tDays), new XAttribute("gross", HotelState.Money(tGross)),
                new XAttribute("discount", HotelState.Money(tDisc)), new XAttribute("commission", HotelState.Money(tComm)),
                new XAttribute("booking_total", HotelState.Money(tNet)), new XAttribute("expenses", HotelState.Money(tExp)),
                new XAttribute("levies", HotelState.Money(tLevy)), new XAttribute("paid", HotelState.Money(tPaid)),
                new XAttribute("balance", HotelState.Money(tBal))));
        return reply;
    }

    static List<XElement> Occupancy(HotelState s, Request r)
    {
        var day = Date(r.Req("ReportDate")) ?? DateTime.Today;
        var month = new DateTime(day.Year, day.Month, 1);
        int nights = DateTime.DaysInMonth(month.Year, month.Month);
        var prop = s.Property(r.Ghid);
        var rooms = prop?.Rooms ?? new List<Room>();
        var booked = s.Bookings.Where(b => b.PropertyId == prop?.Id && !b.IsBlock && HotelState.Holds(b)).SelectMany(b => b.Rooms).ToList();
        int Booked(Room room) => Enumerable.Range(0, nights).Count(i => booked.Any(m => m.Room == room && m.Arrive <= month.AddDays(i) && m.Depart > month.AddDays(i)));
        var perRoom = rooms.Select(m => (Room: m, Nights: Booked(m))).ToList();
        int total = rooms.Count * nights;
        var reply = new List<XElement> { E("occupancy", total == 0 ? 0 : (int)Math.Round(100.0 * perRoom.Sum(p => p.Nights) / total)) };
        reply.AddRange(perRoom.Select(p => new XElement("room", new XAttribute("roomname", p.Room.Name),
            new XAttribute("roompct", (int)Math.Round(100.0 * p.Nights / nights)))));
        return reply;
    }

    // ------------------------------------------------------------------ 20-21: rates

    static List<XElement> RatesView(HotelState s, Request r)
    {
        var plan = s.FindPlan(r.Req("RatePlanName"));
        var from = Date(r.Req("FromDate")) ?? DateTime.Today;
        var days = Math.Clamp(Int(r.Req("DayPeriod")) ?? 1, 1, 60);
        var reply = new List<XElement>();
        if (plan == null) return reply;
        for (int i = 0; i < days; i++)
        {
            var d = from.AddDays(i);
            var x = plan.On(d);
            reply.Add(new XElement("Rates",
                E("ID", plan.Id.ToString(Inv) + d.ToString("yyyyMMdd", Inv)),
                E("from_date", HotelState.Ymd(d)),
                E("room_level", s.AvailableUnits(plan, d)),
                E("room_rate", "Adult rate:  " + string.Join(" / ", x.Adult.Select(HotelState.Money))),
                E("child_rate", HotelState.Money(x.Child)),
                E("infant_rate", HotelState.Money(x.Infant)),
                E("percentage", x.Percentage.ToString("0.##", Inv)),
                E("minimumstay", x.MinStay), E("minimumstay_arrival", x.MinStayArrive),
                E("maximumstay", x.MaxStay), E("maximumstay_arrival", x.MaxStayArrive),
                E("exactstay", x.ExactStay), E("exactstay_arrival", x.ExactStayArrive),
                E("closed_room", x.ClosedRoom ? "true" : "false"),
                E("closed_on_arrival", x.ClosedArrive ? "true" : "false"),
                E("closed_on_departure", x.ClosedDepart ? "true" : "false"),
                E("max_occupancy", x.Adult.Length),
                E("RateString", x.RateString)));
        }
        return reply;
    }

    static readonly (string Attr, DayOfWeek Day)[] Weekdays =
    [
        ("Mo", DayOfWeek.Monday), ("Tu", DayOfWeek.Tuesday), ("We", DayOfWeek.Wednesday), ("Th", DayOfWeek.Thursday),
        ("Fr", DayOfWeek.Friday), ("Sa", DayOfWeek.Saturday), ("Su", DayOfWeek.Sunday),
    ];

    static List<XElement> RateUpdate(HotelState s, Request r)
    {
        var q = r.Root.Element("request");
        if (q == null) return null;
        string V(string name) => q.Element(name)?.Value.Trim();
        var plan = s.FindPlan(V("RatePlan"));
        var from = Date(V("FromDate"));
        var to = Date(V("ToDate"));
        var adult = (V("RoomRate") ?? "").Split('_').Select(Dec).ToList();
        var child = Dec(V("ChildRate"));
        var infant = Dec(V("InfantRate"));
        var pct = Dec(V("Percentage"));
        if (plan == null || from == null || to == null || to < from || (to.Value - from.Value).TotalDays > 731
            || adult.Count == 0 || adult.Any(a => a == null || a < 0) || child == null || infant == null || pct == null)
            return null;
        var week = q.Element("Weekdays");
        var ticked = Weekdays.Where(w => Bool((string)week?.Attribute(w.Attr))).Select(w => w.Day).ToHashSet();
        for (var d = from.Value; d <= to.Value; d = d.AddDays(1))
            if (ticked.Contains(d.DayOfWeek))
                plan.Days[d] = new DayRate
                {
                    Adult = adult.Select(a => a.Value).ToArray(),
                    Child = child.Value,
                    Infant = infant.Value,
                    Percentage = pct.Value,
                    ClosedRoom = Bool(V("ClosedRoom")),
                    ClosedArrive = Bool(V("ClosedToArrive")),
                    ClosedDepart = Bool(V("ClosedToDepart")),
                    MinStay = IntOr0(V("MinStay")),
                    MinStayArrive = IntOr0(V("MinStayArrive")),
                    MaxStay = IntOr0(V("MaxStay")),
                    MaxStayArrive = IntOr0(V("MaxStayArrive")),
                    ExactStay = IntOr0(V("ExactStay")),
                    ExactStayArrive = IntOr0(V("ExactStayArrive")),
                };
        return [];
    }

    // ------------------------------------------------------------------ 22-25: account entries

    static List<XElement> Entry(HotelState s, Request r)
    {
        var b = s.FindBooking(Int(r.Attr("resid")) ?? 0);
        if (b == null) return null;
        var reply = b.Rooms.Select(m => new XElement("rooms", E("roomname", m.Room.Name))).ToList();
        var id = Int(r.Attr("entryid")) ?? 0;
        if (id != 0)
        {
            var e = b.Entries.FirstOrDefault(x => x.Id == id);
            if (e == null) return null;
            reply.Add(new XElement("entry",
                E("entryDesc", e.Desc), E("entryDate", HotelState.Ymd(e.Date)), E("entryDrCr", e.IsCharge ? "c" : "p"),
                E("entryAmt", HotelState.Money(e.Amount)), E("entryAgent", TF(e.Agent)), E("entryVAT", TF(e.Vat)),
                E("entryQty", e.Qty.ToString("0.##", Inv)), E("entryRoom", e.Room)));
        }
        return reply;
    }

    static List<XElement> StatementEntry(HotelState s, Request r)
    {
        var action = Int(r.Val("action"));
        var entryId = Int(r.Val("entryID")) ?? 0;
        if (action == 2)
        {
            var owner = s.Bookings.FirstOrDefault(b => b.Entries.Any(e => e.Id == entryId));
            if (owner == null) return null;
            var gone = owner.Entries.First(e => e.Id == entryId);
            owner.Entries.Remove(gone);
            s.AddAudit(r.User, owner, (gone.Agent ? "Agent" : "Guest") + " account entry deleted: " + gone.Desc + " " + HotelState.Money(gone.Amount));
            return [];
        }
        if (action is not (0 or 1)) return null;

        var bk = s.FindBooking(Int(r.Val("bookingID")) ?? 0);
        var type = Int(r.Val("entryType"));
        var date = Date(r.Val("entryDate"));
        var amount = Dec(r.Val("entryAmt"));
        var desc = r.Val("entryDesc") ?? "";
        var qty = string.IsNullOrWhiteSpace(r.Val("entryQty")) ? 0 : Dec(r.Val("entryQty"));
        if (bk == null || bk.IsBlock || type is not (1 or 2) || date == null || amount == null || qty == null || desc == "")
            return null;
        AccountEntry entry;
        if (action == 0)
            entry = new AccountEntry { Id = s.NewEntryId() };
        else
        {
            entry = bk.Entries.FirstOrDefault(e => e.Id == entryId);
            if (entry == null) return null;
        }
        entry.Type = type.Value;
        entry.Date = date.Value;
        entry.Desc = desc;
        entry.Amount = amount.Value;
        entry.IsCharge = (r.Val("entryDrCr") ?? "c").ToLowerInvariant() != "p";
        entry.Vat = Bool(r.Val("entryVAT"));
        entry.Agent = Bool(r.Val("entryAgent"));
        entry.Petty = Bool(r.Val("entryPetty"));
        entry.Qty = qty.Value;
        entry.Room = r.Val("entryRoom") ?? "";
        if (action == 0) bk.Entries.Add(entry);
        s.AddAudit(r.User, bk, (entry.Agent ? "Agent" : "Guest") + " account entry " + (action == 0 ? "added: " : "updated: ")
            + entry.Desc + " " + HotelState.Money(entry.Amount));
        return [];
    }

    static List<XElement> ExpenseData(HotelState s, Request r) =>
        s.Expenses.Select(x => new XElement("expenses", E("expenseitem", x.Name + " @ " + HotelState.Money(x.Price)))).ToList();
}
