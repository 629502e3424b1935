/*
 * Shows a booking chart with one row per room resource and 19 day columns starting at viewdate.
 * BuildCalendar fetches data for viewdate, ProcessXML turns the reply into the units and events
 * lists, and two grids are then drawn: one holds the unit names, the other holds dates, bookings
 * and free cells. A free cell opens a popup through ShowModal, and the popup's NewBooking and
 * NewBlock read the unit and date back from commandparam. The navigation handlers move viewdate
 * and set the date picker, and its change handler SetDate stores the date in App.StatusDate and
 * rebuilds.
 */
using System.ComponentModel;
using System.Xml;
using Microsoft.Maui;
namespace galbedex.Views;

public partial class AvailabilityPage : ContentPage
{
    public event PropertyChangedEventHandler PropertyChanged;
	/// <summary>
	/// First day column of the chart, and the date that is sent to the data fetch.
	/// </summary>
	DateTime viewdate;
	List<Event> events = null;
    /// <summary>
    /// Assigning through this setter raises PropertyChanged, but ProcessXML fills the backing field
    /// directly and so raises nothing.
    /// </summary>
    public List<Event> Events
    {
        get { return events; }
		set {
			events = value;
			RaiseOnPropertyChanged("Events");
		}
	}

    List<RoomResources> units = null;
    public List<RoomResources> Units
    {
        get { return units; }
        set {
			units = value;
            RaiseOnPropertyChanged("Units");
        }
    }
    public AvailabilityPage()
	{	
        InitializeComponent();

        viewdate = App.StatusDate;

        // When the picker already shows the date, no date change will follow, so the page builds
        // at once. Otherwise only the picker's date is set, and the build is left to SetDate, the
        // date-changed handler, as with Refresh.
        if (pickerButton.Date == viewdate)
        {
            BuildCalendar();
        }
        else
        {
            pickerButton.Date = viewdate;
        }
	}

    private async void BuildCalendar()
    {
        if (!App.NetworkStatus)
        {
            await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        // The lists are replaced before any drawing. On an error reply both lists are empty, so
        // only the header row is built.
        ProcessXML(await Igemsdata.InitializeResources(viewdate));

        DateTime today = viewdate;

        // Column 0 holds labels, so 20 columns give 19 days, from viewdate up to viewdate plus 18.
        var columns = 20;
        // Row 0 is the date header, and row a shows Units[a-1].
        var rows = Units.Count + 1;

        //stack for date grid
        Grid dategrid = new Grid();
        ColumnDefinition columnDefinition = new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Absolute) };
        dategrid.ColumnDefinitions.Add(columnDefinition);

        //stack for property grid
        Grid propgrid = new Grid();
        ColumnDefinition columnDefinition2 = new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Absolute) };
        propgrid.ColumnDefinitions.Add(columnDefinition2);

        Color hlcolour;
        Color textcolour;
        Color basetextcolour;
        // Header text on plain weekdays is white when App.CurrentTheme is true and black
        // otherwise.
        if(App.CurrentTheme)
        {
            basetextcolour = Color.FromRgba("#FFFFFF");
        }
        else
        {
            basetextcolour = Color.FromRgba("#000000");
        }

        // Set when a row's column 0 is drawn, then used by the cells to the right in that row. The
        // loops must visit column 0 first for each row.
        long unitid=0;
        string unitname=""; //to pass to new booking page

        for (int a = 0; a < rows; a++)
        {
            RowDefinition rowd = new RowDefinition() { Height = 50 };
            propgrid.RowDefinitions.Add(rowd);

            RowDefinition rowd2 = new RowDefinition() { Height = 50 };
            dategrid.RowDefinitions.Add(rowd2);

            for (int i = 0; i < columns; i++)
            {

                if (a == 0 && i > 0)
                {
                    // Column i shows viewdate plus i-1 days, so column 1 is viewdate itself.
                    var thisday = today.AddDays(i - 1).DayOfWeek;
                    // The comparison includes the time of day, so the highlight only shows when
                    // viewdate is at midnight.
                    if (today.AddDays(i - 1) == DateTime.Today)
                    {
                        hlcolour = Color.FromRgba("#7B3F00");
                        textcolour = Color.FromRgba("#FFFFFF");
                    }
                    else if (thisday == DayOfWeek.Saturday || thisday == DayOfWeek.Sunday)
                    {
                        hlcolour = Color.FromRgba("#454545");
                        textcolour = Color.FromRgba("#FFFFFF");
                    }
                    else
                    {
                        hlcolour = Color.FromRgba("#00000000");
                        textcolour = basetextcolour;
                    }
                    dategrid.Add(new Label
                    {
                        Text = today.AddDays(i - 1).ToString("ddd\ndd MMM yyyy"),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = textcolour,
                        FontSize = 11,
                        BackgroundColor = hlcolour,
                        Padding = 2
                    }, i, a);
                }

                //for each property, add resource name label
                else if (i == 0 && a > 0)
                {
                    unitname = Units[a-1].Name;
                    propgrid.Add(new Label
                    {
                        Text = unitname,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center,
                        TextColor = Color.FromArgb("#000000"),
                        BackgroundColor = Units[a - 1].Color,
                        Padding = 4
                    }, i, a);

                    // unitid and unitname now hold this row's unit for the lookups in the cells
                    // that follow.
                    unitid=Units[(a - 1)].UnitID;
                    // Unit names are drawn in propgrid, so once any unit row exists, the date
                    // grid's own column 0 shrinks to nothing. It keeps its 80 width only when
                    // there are no units.
                    columnDefinition.Width = new GridLength(0, GridUnitType.Absolute);
                }


                else
                {
                    // The match needs the start's day to equal the column's date; its time of day
                    // is ignored. Only the first event per unit and day is drawn, and one that
                    // starts before the first column has no cell.
                    var foundItem = Events.FirstOrDefault(item => item.StartTime.Date == today.AddDays(i - 1) && item.Resources == unitid);

                    if(foundItem!=null)
                    { 

                        // A booking whose start and end are identical is drawn as a free cell in
                        // the else branch.
                        if (foundItem.StartTime != foundItem.EndTime)
                        {
                            var btnblock = new Button()
                            {
                                Text = foundItem.Subject,
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Center,
                                TextColor = Color.FromArgb("#FFFFFF"),
                                BackgroundColor = foundItem.Color,
                                BorderColor = Color.FromArgb("#EBEBEB"),
                                BorderWidth = 0.5,
                                CornerRadius = 5,
                                FontSize = 12,
                                HeightRequest = 50
                            };

                            // Status 5 is drawn in the block colour chosen in ProcessXML and opens
                            // the block editor. Every other status opens the booking details.
                            if(foundItem.Status==5)
                            {  
                                btnblock.Clicked += async (s, e) =>
                                {
                                    await Navigation.PushAsync(new NewBlockPage(foundItem.ID, "", "EDIT", unitname, today));
                                }; 
                            }
                            else
                            { 

                                btnblock.Clicked += async (s, e) => 
                                {
                                    await Navigation.PushAsync(new BookingDetailPage(foundItem.ID,1));
                                };
                            }

                            if(foundItem.Days==1)
                            {
                                btnblock.WidthRequest = 80;
                            }

                            dategrid.SetRow(btnblock, a);
                            dategrid.SetColumn(btnblock, i);
                            // The button covers Days columns from column i. For example, Days 3 at
                            // i 5 covers columns 5, 6 and 7.
                            dategrid.SetColumnSpan(btnblock, foundItem.Days);

                            dategrid.Add(btnblock);

                            // Skips the columns the span covers. With Days 3 at i 5, i becomes 7
                            // and the loop moves on to 8, so those cells get no free button.
                            i = i + (foundItem.Days-1);
                        }
                        else
                        {
                            // The unit name and date are baked into the button's text parameter as
                            // "name;date". NewBooking and NewBlock split this on ";" and parse the
                            // date back.
                            var btn = new Button { BackgroundColor = Color.FromArgb("#00000000"), BorderColor = Color.FromArgb("#cccccc"), BorderWidth = 0.5, WidthRequest = 80, CornerRadius = 0, CommandParameter = unitname + ";" + today.AddDays(i - 1).ToString(), HeightRequest = 50 };
                            btn.Clicked += (object? sender, EventArgs e) => { ShowModal(((Button)sender).CommandParameter.ToString()); };

                            dategrid.SetRow(btn, a);
                            dategrid.SetColumn(btn, i);

                            dategrid.Add(btn);
                        }
                    }
                    else if(a != 0 && i!=0)
                    {
                        var btn = new Button { BackgroundColor = Color.FromArgb("#00000000"), BorderColor = Color.FromArgb("#cccccc"), BorderWidth = 0.5, WidthRequest = 80, CornerRadius = 0, CommandParameter = unitname + ";" + today.AddDays(i - 1).ToString(), HeightRequest = 50 };
                        btn.Clicked += (object? sender, EventArgs e) => { ShowModal(((Button)sender).CommandParameter.ToString()); };

                        dategrid.SetRow(btn, a);
                        dategrid.SetColumn(btn, i);

                        dategrid.Add(btn);
                    }
                }
            }
        }

        // Cleared again once the reply is in, so two builds started close together leave one grid.
        ResourceVLayout.Children.Clear();
        VLayout.Children.Clear();
        VLayout.Add(dategrid);
        ResourceVLayout.Add(propgrid);
    }

    async void ShowModal(string btnparam)
    {
        // Users whose role is "staff" get an alert and no popup, so they cannot reach NewBooking
        // or NewBlock.
        if(App.roleid=="staff")
        {
            await DisplayAlertAsync("Denied", "You do not have permission.", "OK");
            return;
        }
        // Stores the cell's "unit;date" text, which NewBooking and NewBlock read when the popup's
        // actions run.
        commandparam.Text = btnparam;
        sfPopup.IsOpen = true;
    }

    private void ProcessXML(string strResults)
    {
        // Uses the fields rather than the properties, so no change notification is raised.
        events = new List<Event>();
        units = new List<RoomResources>();
        
        // These three reply strings mean the fetch failed. The alert is not awaited, and the
        // method returns with both lists empty.
        if(strResults=="connerror" || strResults=="servererror" || strResults=="unauthorised")
        {
            DisplayAlertAsync("Error", CommonCode.ConnError(strResults), "OK");

            return;
        }

        int unitcount = 0;

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(strResults);

        foreach (XmlNode node in xmlDoc.GetElementsByTagName("RoomResources"))
        {
            // ID is the running index in reply order. The colour gets a "#" prefix before parsing.
            // A missing ID element gives a null text, which Convert.ToInt64 turns into 0.
            Units.Add(new RoomResources { ID = unitcount, Name = node.SelectSingleNode("RoomName")?.InnerText, Color = Color.FromArgb("#" + node.SelectSingleNode("RoomColour")?.InnerText), UnitID = Convert.ToInt64(node.SelectSingleNode("ID")?.InnerText), IsAvailable = true });
            unitcount++;
        }

        // Declared outside the loop, so a status not handled in the switch keeps the previous
        // booking's colour. For the first booking, it keeps this green value.
        var statusColour = "#3CB371";

        foreach (XmlNode node in xmlDoc.GetElementsByTagName("Bookings"))
        {
            // A missing Status element converts to 0, which falls through the switch.
            int status = Convert.ToInt32(node.SelectSingleNode("Status")?.InnerText);

            switch(status)
            {
                case 1: 
                    statusColour = "#3CB371";
                    break;
                case 2:
                    statusColour = "#e64949";
                    break;
                case 4:
                    statusColour = "#477dbf";
                    break;
                case 5:
                    statusColour = "#c99b51";
                    break;
            }

            // In and Out are read without a null check, so a booking without them throws. Text
            // that DateTime.Parse cannot read throws too.
            var startdate = DateTime.Parse(node.SelectSingleNode("In").InnerText);
            var enddate = DateTime.Parse(node.SelectSingleNode("Out").InnerText);
            var totald = (enddate.Date - startdate.Date);
            // Calendar days, times of day ignored, and at least one column. In 1 Mar 14:00 and
            // Out 4 Mar 10:00 give 3 days; In and Out on the same day give 1.
            var totaldays = Math.Max(1, totald.Days);

            var @event = new Event
            {
                StartTime = startdate,
                EndTime = enddate,
                Subject = node.SelectSingleNode("Surname")?.InnerText,
                Color = Color.FromArgb(statusColour),
                ID = node.SelectSingleNode("resID")?.InnerText,
                Status = status,
                Resources = Convert.ToInt64(node.SelectSingleNode("roomID")?.InnerText),
                Days = totaldays
            };

            Events.Add(@event);
        }
    }

    private void RaiseOnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    void NewBooking(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        // The text before the ";" is the unit name and the text after is the date. Both were put
        // into the cell button's parameter when it was built.
        string[] unitdata = commandparam.Text.Split(";");

        Navigation.PushAsync(new NewBookingPage("0", "0","NEW BOOKING", unitdata[0], DateTime.Parse(unitdata[1])));
    }

    void NewBlock(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        string[] unitdata = commandparam.Text.Split(";");

        // The first two arguments are "0", unlike the cell edit path, which passes the booking ID.
        Navigation.PushAsync(new NewBlockPage("0","0","NEW BLOCK", unitdata[0], DateTime.Parse(unitdata[1])));
    }

    void SetDate(object sender, DateChangedEventArgs e)
    {
        // Stored in viewdate and in App.StatusDate even when offline, so the chosen date is kept
        // for the next build.
        viewdate = Convert.ToDateTime(e.NewDate);
        App.StatusDate = viewdate;

        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        // Blanks the chart while the fetch is in progress. BuildCalendar clears the layouts again
        // once the reply is in.
        ResourceVLayout.Children.Clear();
        VLayout.Children.Clear();
        BuildCalendar();
    }

    void PlusSeven(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        // Only viewdate and the picker change here. The rebuild comes from the picker's date
        // change through SetDate, which also stores App.StatusDate.
        viewdate = viewdate.AddDays(7);
        Refresh();
    }

    void MinusThirty(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        viewdate = viewdate.AddDays(-30);
        Refresh();
    }

    void MinusSeven(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        viewdate = viewdate.AddDays(-7);
        Refresh();
    }

    void PlusThirty(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        viewdate = viewdate.AddDays(30);
        Refresh();
    }

    void Refresh()
    {
        // The round trip through "dd MMM yyyy" drops the time of day, so a viewdate at 15:30
        // reaches the picker as midnight of the same day. The parse uses the current culture.
        pickerButton.Date = Convert.ToDateTime(viewdate.ToString("dd MMM yyyy"));
    }

    void TodayClicked(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        viewdate = DateTime.Today;

        // When the picker already shows today, setting it would not raise a date change, so this
        // branch does SetDate's work: it stores App.StatusDate, clears the layouts and builds.
        if (pickerButton.Date == viewdate)
        {
            App.StatusDate = viewdate;

            ResourceVLayout.Children.Clear();
            VLayout.Children.Clear();
            BuildCalendar();
        }
        else
        {
            Refresh();
        }
        
    }

    void RefreshClicked(object sender, EventArgs e)
    {
        if (!App.NetworkStatus)
        {
            DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            return;
        }

        // Rebuilds for the current viewdate without touching the picker, which is needed because
        // the picker's date does not change here.
        App.StatusDate = viewdate;

        ResourceVLayout.Children.Clear();
        VLayout.Children.Clear();
        BuildCalendar();
    }

    void ShowHelp(object sender, EventArgs e)
    {
        var msg = "";
        msg = msg + "Tap date to change view date.\n";
        msg = msg + "Tap empty calendar cell to add.\n";
        msg = msg + "Tap booking to open.";
        DisplayAlertAsync("Help", msg, "OK");
    }
}
