// Stand-in for the hotel property-management server (which can't be had): answers the client's
// protocol from in-memory state. This file holds that state, its seeding from hotel-seed.xml and
// the queries every reply is computed from (counts, accounts, rates per day, occupancy).
using System.Globalization;
using System.Xml.Linq;

namespace HotelServer;

public sealed class User
{
    public string Name;
    public string Role;
}

public sealed class Agent
{
    public string Name;
    public decimal Commission;
}

public sealed class Property
{
    public int Id;
    public string Name;
    public decimal LevyPerNight;
    public List<Room> Rooms = new();
    public List<string> RoomTypes = new();
    public List<RatePlan> Plans = new();
}

public sealed class Room
{
    public int Id;
    public int PropertyId;
    public string Name;
    public string Type;
    public string Colour;
}

/// <summary>The rates and restrictions of one day of a plan.</summary>
public sealed class DayRate
{
    public decimal[] Adult;
    public decimal Child, Infant, Percentage;
    public bool ClosedRoom, ClosedArrive, ClosedDepart;
    public int MinStay, MinStayArrive, MaxStay, MaxStayArrive, ExactStay, ExactStayArrive;

    public string RateString => string.Join("_", Adult.Select(HotelState.Money));
}

public sealed class RatePlan
{
    public int Id;
    public int PropertyId;
    public string Name;
    public string RoomType;
    public DayRate Base;
    /// <summary>Days changed by rateupdate; any other day has the plan's base values.</summary>
    public Dictionary<DateTime, DayRate> Days = new();

    public DayRate On(DateTime day) => Days.TryGetValue(day.Date, out var r) ? r : Base;
}

public sealed class BookedRoom
{
    public int Id;
    public Room Room;
    public string RoomType;
    public DateTime Arrive, Depart;
    public decimal Rate;
    public int Adults, Children, Infants;

    public int Nights => Math.Max(0, (Depart - Arrive).Days);
}

public sealed class AccountEntry
{
    public int Id;
    /// <summary>1 statement entry, 2 expense.</summary>
    public int Type;
    public DateTime Date;
    public string Desc;
    public decimal Amount;
    public bool IsCharge;
    public bool Vat, Agent, Petty;
    public decimal Qty;
    public string Room;
}

/// <summary>A booking, or a block (IsBlock, Status 5, Surname = its description).</summary>
public sealed class Booking
{
    public int Id;
    public int PropertyId;
    public bool IsBlock;
    public int Status;
    public string Ref = "", TheirRef = "", Surname = "", Firstname = "", Email = "", Tel = "", Cell = "";
    public string Country = "", Agent = "";
    public decimal Discount;
    public string Notes = "", OfficeNotes = "", Memo = "";
    public bool CheckedIn, CheckedOut;
    public DateTime Entered;
    public List<BookedRoom> Rooms = new();
    public List<AccountEntry> Entries = new();

    public DateTime Arrive => Rooms.Min(r => r.Arrive);
    public DateTime Depart => Rooms.Max(r => r.Depart);
}

public sealed class AuditRow
{
    public int PropertyId;
    public string User;
    public DateTime When;
    public string Description;
    public int RecordId;
    public string Ref;
    public string Surname;
    public int Status;
}

/// <summary>One row of a guest or agent account as the booking reply shows it.</summary>
public sealed class AccountRow
{
    public DateTime Date;
    public string Description;
    public decimal Amount;
    public bool IsCharge;
    public int EntryId;
    public int EntryType;
}

public sealed class HotelState
{
    public const string SeedFileName = "hotel-seed.xml";
    public const int BlockStatus = 5;

    /// <summary>Every request runs under this lock.</summary>
    public readonly object Lock = new();

    public string Code;
    public string Version;
    public List<User> Users = new();
    public List<(int Number, string Name)> Statuses = new();
    public List<Agent> Agents = new();
    public List<string> Countries = new();
    public List<(string Name, decimal Price)> Expenses = new();
    public List<Property> Properties = new();
    public List<Booking> Bookings = new();
    public List<AuditRow> Audit = new();

    int nextBookingId = 1, nextRoomId = 1, nextEntryId = 1;

    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static string Money(decimal d) => d.ToString("0.00", Inv);
    public static string Ymd(DateTime d) => d.ToString("yyyy-MM-dd", Inv);
    /// <summary>Display-only dates (lists, accounts, audit, summary).</summary>
    public static string Display(DateTime d) => d.ToString("dd MMM yyyy", Inv);

    // ------------------------------------------------------------------ seed

    public static HotelState Load(string path)
    {
        var today = DateTime.Today;
        var x = XDocument.Load(path).Root;
        DateTime Day(XElement e, string name) => today.AddDays((int?)e.Attribute(name) ?? 0);
        string S(XElement e, string name) => (string)e.Attribute(name) ?? "";
        decimal D(XElement e, string name) => decimal.Parse((string)e.Attribute(name) ?? "0", Inv);

        var s = new HotelState { Code = S(x, "code"), Version = S(x, "version") };
        foreach (var u in x.Element("users").Elements("user"))
            s.Users.Add(new User { Name = S(u, "name"), Role = S(u, "role") });
        foreach (var st in x.Element("statuses").Elements("status"))
            s.Statuses.Add(((int)st.Attribute("number"), S(st, "name")));
        foreach (var a in x.Element("agents").Elements("agent"))
            s.Agents.Add(new Agent { Name = S(a, "name"), Commission = D(a, "commission") });
        foreach (var c in x.Element("countries").Elements("country"))
            s.Countries.Add(c.Value);
        foreach (var e in x.Element("expenses").Elements("expense"))
            s.Expenses.Add((S(e, "name"), D(e, "price")));

        foreach (var p in x.Elements("property"))
        {
            var prop = new Property { Id = (int)p.Attribute("id"), Name = S(p, "name"), LevyPerNight = D(p, "levy") };
            foreach (var r in p.Elements("room"))
            {
                var room = new Room { Id = (int)r.Attribute("id"), PropertyId = prop.Id, Name = S(r, "name"), Type = S(r, "type"), Colour = S(r, "colour") };
                prop.Rooms.Add(room);
                if (!prop.RoomTypes.Contains(room.Type)) prop.RoomTypes.Add(room.Type);
            }
            foreach (var rp in p.Elements("rateplan"))
                prop.Plans.Add(new RatePlan
                {
                    Id = (int)rp.Attribute("id"),
                    PropertyId = prop.Id,
                    Name = S(rp, "name"),
                    RoomType = S(rp, "roomtype"),
                    Base = new DayRate
                    {
                        Adult = S(rp, "rates").Split('_').Select(v => decimal.Parse(v, Inv)).ToArray(),
                        Child = D(rp, "child"),
                        Infant = D(rp, "infant"),
                    },
                });
            s.Properties.Add(prop);
        }

        foreach (var b in x.Elements("booking"))
        {
            var bk = new Booking
            {
                Id = (int)b.Attribute("id"),
                PropertyId = (int)b.Attribute("property"),
                Status = (int)b.Attribute("status"),
                Surname = S(b, "surname"),
                Firstname = S(b, "firstname"),
                Agent = S(b, "agent"),
                Country = S(b, "country"),
                Email = S(b, "email"),
                Tel = S(b, "tel"),
                Cell = S(b, "cell"),
                Discount = D(b, "discount"),
                Entered = Day(b, "entered"),
            };
            bk.Ref = s.MakeRef(bk.Id);
            var prop = s.Property(bk.PropertyId);
            foreach (var r in b.Elements("room"))
            {
                var room = prop.Rooms.First(m => m.Name == S(r, "name"));
                bk.Rooms.Add(new BookedRoom
                {
                    Id = s.nextRoomId++,
                    Room = room,
                    RoomType = room.Type,
                    Arrive = Day(r, "arrive"),
                    Depart = Day(r, "depart"),
                    Rate = D(r, "rate"),
                    Adults = (int?)r.Attribute("adults") ?? 0,
                    Children = (int?)r.Attribute("children") ?? 0,
                    Infants = (int?)r.Attribute("infants") ?? 0,
                });
            }
            foreach (var e in b.Elements("entry"))
                bk.Entries.Add(new AccountEntry
                {
                    Id = s.nextEntryId++,
                    Type = (int)e.Attribute("type"),
                    Date = Day(e, "date"),
                    Desc = S(e, "desc"),
                    Amount = D(e, "amount"),
                    IsCharge = S(e, "drcr") != "p",
                    Agent = S(e, "agent") == "true",
                    Qty = D(e, "qty"),
                    Room = S(e, "room"),
                });
            s.Bookings.Add(bk);
        }
        foreach (var b in x.Elements("block"))
        {
            var prop = s.Property((int)b.Attribute("property"));
            var room = prop.Rooms.First(m => m.Name == S(b, "room"));
            s.Bookings.Add(new Booking
            {
                Id = (int)b.Attribute("id"),
                PropertyId = prop.Id,
                IsBlock = true,
                Status = BlockStatus,
                Surname = S(b, "description"),
                Entered = today,
                Rooms = { new BookedRoom { Id = s.nextRoomId++, Room = room, RoomType = room.Type, Arrive = Day(b, "arrive"), Depart = Day(b, "depart") } },
            });
        }
        s.nextBookingId = s.Bookings.Count == 0 ? 1001 : s.Bookings.Max(b => b.Id) + 1;
        return s;
    }

    // ------------------------------------------------------------------ ids and lookups

    public int NewBookingId() => nextBookingId++;
    public int NewRoomId() => nextRoomId++;
    public int NewEntryId() => nextEntryId++;
    public string MakeRef(int id) => Code + "-" + id.ToString(Inv);

    public bool IsCode(string code) => string.Equals(code?.Trim(), Code, StringComparison.OrdinalIgnoreCase);
    public User FindUser(string name) => Users.FirstOrDefault(u => string.Equals(u.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));
    public Property Property(int id) => Properties.FirstOrDefault(p => p.Id == id);
    public Booking FindBooking(int id) => Bookings.FirstOrDefault(b => b.Id == id);
    public RatePlan FindPlan(string name) => Properties.SelectMany(p => p.Plans).FirstOrDefault(p => p.Name == name?.Trim());
    public Room FindRoom(Property p, string name) => p?.Rooms.FirstOrDefault(r => string.Equals(r.Name, name?.Trim(), StringComparison.OrdinalIgnoreCase));

    public string StatusText(int status) => status == BlockStatus ? "Blocked" : Statuses.FirstOrDefault(s => s.Number == status).Name ?? "";
    public bool IsStatus(int status) => Statuses.Any(s => s.Number == status);
    public Agent AgentOf(Booking b) => Agents.FirstOrDefault(a => a.Name == b.Agent);
    /// <summary>The first agent, "(Private)", means the guest pays the accommodation.</summary>
    public bool IsPrivate(Booking b) => string.IsNullOrEmpty(b.Agent) || Agents.Count == 0 || b.Agent == Agents[0].Name;

    // ------------------------------------------------------------------ what holds rooms

    /// <summary>Cancelled bookings and quotes hold no room and are not in counts, lists,
    /// the calendar or the reports (search still finds them).</summary>
    public static bool Holds(Booking b) => b.IsBlock || (b.Status != 3 && b.Status != 7);

    public IEnumerable<Booking> ActiveBookings(int propertyId) =>
        Bookings.Where(b => b.PropertyId == propertyId && !b.IsBlock && Holds(b));

    /// <summary>The four lists of the home page; counts are their sizes.</summary>
    public IEnumerable<Booking> List(int propertyId, DateTime day, int kind)
    {
        day = day.Date;
        return ActiveBookings(propertyId).Where(b => kind switch
        {
            1 => b.Arrive == day,
            2 => b.Depart == day,
            3 => b.Arrive < day && b.Depart > day,
            4 => b.Status == 2 && b.Depart > day,
            _ => false,
        }).OrderBy(b => b.Arrive).ThenBy(b => b.Surname);
    }

    public string Counts(int propertyId, DateTime day) =>
        string.Join("/", Enumerable.Range(1, 4).Select(k => List(propertyId, day, k).Count().ToString(Inv)));

    /// <summary>Is the room taken on the night starting that day (by a booking or a block)?</summary>
    public bool Taken(Room room, DateTime night) =>
        Bookings.Where(Holds).SelectMany(b => b.Rooms).Any(r => r.Room == room && r.Arrive <= night && r.Depart > night);

    // ------------------------------------------------------------------ accounts

    /// <summary>The rows of the guest or agent account by date: the accommodation (not editable,
    /// EntryId 0; on the agent's account unless the agent is "(Private)") and the saved entries.</summary>
    public List<AccountRow> Account(Booking b, bool agentAccount)
    {
        var rows = new List<AccountRow>();
        if (!b.IsBlock && agentAccount == !IsPrivate(b))
            foreach (var r in b.Rooms)
                rows.Add(new AccountRow
                {
                    Date = r.Arrive,
                    Description = "Accommodation " + r.Room.Name + ", " + r.Nights + (r.Nights == 1 ? " night" : " nights")
                        + (b.Discount != 0 ? " less " + b.Discount.ToString("0.##", Inv) + "%" : ""),
                    Amount = Accommodation(b, r),
                    IsCharge = true,
                });
        foreach (var e in b.Entries.Where(e => e.Agent == agentAccount))
            rows.Add(new AccountRow
            {
                Date = e.Date,
                Description = e.Type == 2 && e.Qty > 1 ? e.Desc + " x " + e.Qty.ToString("0.##", Inv) : e.Desc,
                Amount = e.Amount,
                IsCharge = e.IsCharge,
                EntryId = e.Id,
                EntryType = e.Type,
            });
        return rows.OrderBy(r => r.Date).ThenBy(r => r.EntryId).ToList();
    }

    public static decimal Gross(BookedRoom r) => r.Nights * r.Rate;
    public static decimal Accommodation(Booking b, BookedRoom r) => Math.Round(Gross(r) * (1 - b.Discount / 100m), 2);

    public (decimal Charges, decimal Payments, decimal Balance) Balances(Booking b, bool agentAccount)
    {
        var rows = Account(b, agentAccount);
        decimal c = rows.Where(r => r.IsCharge).Sum(r => r.Amount);
        decimal p = rows.Where(r => !r.IsCharge).Sum(r => r.Amount);
        return (c, p, c - p);
    }

    // ------------------------------------------------------------------ rates

    public int AvailableUnits(RatePlan plan, DateTime night)
    {
        var p = Property(plan.PropertyId);
        return p.Rooms.Count(r => r.Type == plan.RoomType && !Taken(r, night));
    }

    /// <summary>The adult rate of the plan for the room over the stay (first night, two adults
    /// or the plan's top occupancy if smaller, percentage applied), or null for "No Rate".</summary>
    public decimal? RoomRate(RatePlan plan, Room room, DateTime from, DateTime to)
    {
        if (room == null || plan.RoomType != room.Type) return null;
        if (to <= from) to = from.AddDays(1);
        for (var d = from; d < to; d = d.AddDays(1))
            if (plan.On(d).ClosedRoom) return null;
        var first = plan.On(from);
        var adult = first.Adult[Math.Min(2, first.Adult.Length) - 1];
        return Math.Round(adult * (1 + first.Percentage / 100m), 2);
    }

    // ------------------------------------------------------------------ audit

    public void AddAudit(string user, Booking b, string description) =>
        Audit.Add(new AuditRow
        {
            PropertyId = b.PropertyId,
            User = user ?? "",
            When = DateTime.Now,
            Description = description,
            RecordId = b.Id,
            Ref = b.Ref,
            Surname = b.Surname,
            Status = b.IsBlock ? BlockStatus : b.Status,
        });
}
