/*
 * Backs a page that creates a booking, edits one, or adds a booked room to one. The constructor
 * fills the pickers from App-wide lists, has the view model start a blank booking or load an
 * existing one, and sets the title text by mode. SendBooking later reads that title text to choose
 * the booking type. Choosing a room calls GetRates, which replaces the shared Rates list shown by
 * the rate picker, and picking a rate copies its amount into RateEdit. SendBooking validates the
 * form, builds booking XML, sends it through Igemsdata.SaveBooking and opens BookingDetailPage on
 * success.
 */
#pragma warning disable
using galbedex.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Security;
using System.Text;
using System.Xml;

namespace galbedex.Views;

public partial class NewBookingPage : ContentPage
{
    /// <summary>
    /// Backing field for the static Rates property. Because it is static, every instance of this
    /// page shares it, and each new page or GetRates call replaces the list the others last saw.
    /// </summary>
    private static ObservableCollection<string> _rate;

    public NewBookingPage(string resID, string GuestRoomID, string mode, string RoomName, DateTime FromDate)
    {
        InitializeComponent();

        StatusPicker.ItemsSource = App.States;
        AgentPicker.ItemsSource = App.Agents;
        CountryPicker.ItemsSource = App.Countries;
        RoomPicker.ItemsSource = App.RoomNames;
        RoomTypePicker.ItemsSource = App.RoomTypes;
        Title = App.Title;

        // A resID of "0" means there is no existing reservation, so the view model starts a blank
        // booking for the given date and room. Any other value loads that reservation and guest
        // room.
        if (resID == "0")
        {
            viewModel.NewBooking(FromDate, RoomName);
        }
        else
        {
            viewModel.FetchBooking(resID, GuestRoomID);
        }
        if (mode == "EDIT")
        {
            BookingTitle.Text = "EDIT BOOKING";
        }
        else if (mode == "ADD")
        {
            BookingTitle.Text = "ADD BOOKED ROOM";
            StatusPicker.IsEnabled = false;
            SurnameEdit.IsEnabled = false;
            ForenameEdit.IsEnabled = false;
            EmailEdit.IsEnabled = false;
            TelephoneEdit.IsEnabled = false;
            MobileEdit.IsEnabled = false;
            AgentPicker.IsEnabled = false;
            CountryPicker.IsEnabled = false;
            DiscountEdit.IsEnabled = false;
        }
        else
        {
            BookingTitle.Text = "NEW BOOKING";
        }
        // Starts the rate list with only the placeholder, so the rate picker shows "-select-"
        // until GetRates fills it.
        Rates = new ObservableCollection<string>();
        Rates.Add("-select-");
        RateTypePicker.ItemsSource = Rates;
        RateTypePicker.SelectedItem = "-select-";
    }

    /// <summary>
    /// Runs on submit. Validation, XML building and the save call happen in that order.
    /// </summary>
    private async void SendBooking(object sender, EventArgs e)
    {

        // Every failed check appends its own line before anything is shown. The user sees all
        // problems in one alert, and nothing is sent if any check fails.
        string input = "";

        if (string.IsNullOrEmpty(SurnameEdit.Text))
        {
            input += "Surname required.\n";
        }
        if (string.IsNullOrEmpty(ForenameEdit.Text))
        {
            input += "Firstname required.\n";
        }
        DateTime Arrive = System.Convert.ToDateTime(pickerArrive.Date);
        DateTime Depart = System.Convert.ToDateTime(pickerDepart.Date);

        // Departing on the arrival day also fails. Arriving on the 2nd and departing on the 3rd
        // passes; departing on the 2nd does not.
        if (Depart <= Arrive)
        {
            input += "Arrive must be before Departure.\n";
        }
        if (RoomPicker.SelectedItem == "-select-")
        {
            input += "Select a Room.\n";
        }
        if (RoomTypePicker.SelectedItem == "-select-")
        {
            input += "Select a Room Type.\n";
        }

        if (string.IsNullOrEmpty(RateEdit.Text))
        {
            input += "Enter a Rate.\n";
        }
        if (string.IsNullOrEmpty(DiscountEdit.Text))
        {
            input += "Enter a Discount.\n";
        }
        if (input != "")
        {
            await DisplayAlertAsync("Input Error", input, "OK");
            return;
        }
        string bookingtype;
        string prevref;
        // The booking type comes from the title set in the constructor. NEW BOOKING sends "new"
        // with prevref "0". EDIT BOOKING sends "modified". Anything else sends "add". The last two
        // refer back to App.resID.
        if (BookingTitle.Text == "NEW BOOKING")
        {
            bookingtype = "new";
            prevref = "0";
        }
        else if (BookingTitle.Text == "EDIT BOOKING")
        {
            bookingtype = "modified";
            prevref = App.resID;
        }
        else
        {
            bookingtype = "add";
            prevref = App.resID;
        }

        // A status name not matched by the switch keeps this default "2", the same code as
        // Provisional.
        string status = "2";

        var select = StatusPicker.SelectedItem.ToString();
        switch (select)
        {
            case ("Provisional"):
                status = "2";
                break;
            case ("Confirmed"):
                status = "1";
                break;
            case ("Cancelled"):
                status = "3";
                break;
            case ("Wait Listed"):
                status = "4";
                break;
            case ("Quote"):
                status = "7";
                break;
        }

        // Free-text and picker values pass through SecurityElement.Escape, so characters such as <
        // and & become entities and keep the XML well formed. Dates are written as yyyy-MM-dd.
        var bookingXml = new StringBuilder();

        bookingXml.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
        bookingXml.Append("<booking>\r\n");
        bookingXml.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID.ToString() + "\" user=\"" + App.Username + "\" key=\"YOUR_API_KEY\"/>");
        bookingXml.Append("<bookingtype>" + bookingtype + "</bookingtype>\r\n");

        // Only modified and add requests carry the previous reference and guest room id, which tie
        // the request to the existing reservation.
        if (bookingtype == "modified" || bookingtype == "add")
        {
            bookingXml.Append("<prevref>" + SecurityElement.Escape(prevref) + "</prevref>\r\n");
            bookingXml.Append("<guestroomid>" + App.GuestRoomID + "</guestroomid>\r\n");

        }
        bookingXml.Append("<status>" + status + "</status>\r\n");
        bookingXml.Append("<surname>" + SecurityElement.Escape(SurnameEdit.Text.Trim()) + "</surname>\r\n");
        bookingXml.Append("<forename>" + SecurityElement.Escape(ForenameEdit.Text.Trim()) + "</forename>\r\n");
        bookingXml.Append("<telephone>" + SecurityElement.Escape((TelephoneEdit.Text ?? "").Trim()) + "</telephone>\r\n");
        bookingXml.Append("<mobile>" + SecurityElement.Escape((MobileEdit.Text ?? "").Trim()) + "</mobile>\r\n");
        bookingXml.Append("<email>" + SecurityElement.Escape((EmailEdit.Text ?? "").Trim()) + "</email>\r\n");
        bookingXml.Append("<country>" + SecurityElement.Escape(CountryPicker.SelectedItem.ToString()) + "</country>\r\n");
        bookingXml.Append("<agent>" + SecurityElement.Escape(AgentPicker.SelectedItem.ToString()) + "</agent>\r\n");
        bookingXml.Append("<arrive>" + Arrive.ToString("yyyy-MM-dd") + "</arrive>\r\n");
        bookingXml.Append("<depart>" + Depart.ToString("yyyy-MM-dd") + "</depart>\r\n");
        bookingXml.Append("<discount>" + SecurityElement.Escape((DiscountEdit.Text ?? "").Trim()) + "</discount>\r\n");

        // People counts come from the numeric controls' Value. dnm is always sent as 0.
        bookingXml.Append("<people adults=\"" + numericAdults.Value.ToString() + "\" children=\"" + numericChildren.Value.ToString() + "\" infants=\"" + numericInfants.Value.ToString() + "\"/>\r\n");
        bookingXml.Append("<room room_id=\"" + SecurityElement.Escape(RoomPicker.SelectedItem.ToString()) + "\" room_type=\"" + SecurityElement.Escape(RoomTypePicker.SelectedItem.ToString()) + "\" dnm=\"0\" rate=\"" + SecurityElement.Escape((RateEdit.Text ?? "").Trim()) + "\"/>\r\n");
        bookingXml.Append("</booking>\r\n");

        // SaveBooking reports failure as one of three fixed strings. Any other reply counts as
        // success, and the page moves to the detail view for App.resID.
        string Resp = await Igemsdata.SaveBooking(bookingXml.ToString());
        if (Resp == "connerror" || Resp == "servererror" || Resp == "unauthorised")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(Resp), "OK");
        }
        else
        {
            await Navigation.PushAsync(new BookingDetailPage(App.resID, 0));
        }
    }
    /// <summary>
    /// The picker handlers copy the chosen item back into SelectedItem. A SelectedIndex of -1 means
    /// nothing is selected and is ignored.
    /// </summary>
    public void StatusPickerClicked(object sender, EventArgs e)
    {
        var s = (Picker)sender;
        int selectedIndex = s.SelectedIndex;
        if (selectedIndex != -1)
        {
            StatusPicker.SelectedItem = (string)s.ItemsSource[selectedIndex];
        }
    }
    /// <summary>
    /// GetRates swaps in a whole new collection, so the rate picker keeps showing the old instance
    /// until its ItemsSource is set again.
    /// </summary>
    public static ObservableCollection<string> Rates
    {
        get { return _rate; }
        set { _rate = value; }
    }
    void AgentPickerClicked(object sender, EventArgs e)
    {
        var s = (Picker)sender;
        int selectedIndex = s.SelectedIndex;
        if (selectedIndex != -1)
        {
            AgentPicker.SelectedItem = (string)s.ItemsSource[selectedIndex];
        }
    }
    void CountryPickerClicked(object sender, EventArgs e)
    {
        var s = (Picker)sender;
        int selectedIndex = s.SelectedIndex;
        if (selectedIndex != -1)
        {
            CountryPicker.SelectedItem = (string)s.ItemsSource[selectedIndex];
        }
    }
    /// <summary>
    /// Choosing a room also refreshes the rates, using whatever dates the date pickers hold at that
    /// moment.
    /// </summary>
    void RoomPickerClicked(object sender, EventArgs e)
    {
        var s = (Picker)sender;
        int selectedIndex = s.SelectedIndex;
        if (selectedIndex != -1)
        {
            RoomPicker.SelectedItem = (string)s.ItemsSource[selectedIndex];
            GetRates();
        }
    }

    void RoomTypePickerClicked(object sender, EventArgs e)
    {
        var s = (Picker)sender;
        int selectedIndex = s.SelectedIndex;
        if (selectedIndex != -1)
        {
            RoomTypePicker.SelectedItem = (string)s.ItemsSource[selectedIndex];
        }
    }

    async void RatePickerClicked(object sender, EventArgs e)
    {
        var s = (Picker)sender;
        int selectedIndex = s.SelectedIndex;
        // Index 0 is the "-select-" placeholder and -1 means no selection, so both leave RateEdit
        // unchanged.
        if (selectedIndex != 0 && selectedIndex != -1)
        {
            var r = System.Convert.ToString(s.ItemsSource[selectedIndex]);
            // Each rate entry is split on ':' and the text after the first colon is the amount,
            // an invariant decimal. For example, "Standard: 85.5" gives "85.5", shown as "85.50"
            // by N2 in the current culture.
            string[] rate = r.Split(':');

            // Entries whose amount part contains "No Rate" leave RateEdit as it was.
            if (!rate[1].Contains("No Rate"))
            {
                var amount = rate[1].Trim();
                RateEdit.Text = Convert.ToDecimal(amount, System.Globalization.CultureInfo.InvariantCulture).ToString("N2");
            }
        }
    }

    /// <summary>
    /// Runs when the rate picker gains focus. If no room is chosen or the dates are out of order,
    /// it lists the problems and takes focus away from the rate picker.
    /// </summary>
    async void ShowRatePicker(object sender, FocusEventArgs e)
    {
        string input = "";
        if (RoomPicker.SelectedItem == "-select-")
        {
            input += "Select a room.\n";
        }
        DateTime Arrive = System.Convert.ToDateTime(pickerArrive.Date);
        DateTime Depart = System.Convert.ToDateTime(pickerDepart.Date);
        if (Depart <= Arrive)
        {
            input += "Arrive must be before Departure.";
        }
        if (input != "")
        {
            DisplayAlertAsync("Input Error", input, "OK");
            RateTypePicker.Unfocus();
        }
    }

    /// <summary>
    /// Requests rates for the selected room between the arrival and departure dates, both sent as
    /// yyyy-MM-dd. Connection, server and authorisation failures show an alert and keep the current
    /// list.
    /// </summary>
    async void GetRates()
    {
        string result = await Igemsdata.Rates(RoomPicker.SelectedItem.ToString(), System.Convert.ToDateTime(pickerArrive.Date).ToString("yyyy-MM-dd"), System.Convert.ToDateTime(pickerDepart.Date).ToString("yyyy-MM-dd"));
        if (result == "connerror" || result == "servererror" || result == "unauthorised")
        {
            await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
            return;
        }
        // Each <rates> element adds the text of its first <rate> child, after the placeholder at
        // index 0 that RatePickerClicked skips.
        XmlDocument xmlList = new XmlDocument();
        xmlList.LoadXml(result);
        var nodelist = xmlList.GetElementsByTagName("rates");
        Rates = new ObservableCollection<string>();
        Rates.Add("-select-");
        foreach (XmlNode node in nodelist)
        {
            Rates.Add(node.SelectSingleNode("rate").InnerText);
        }
        RateTypePicker.ItemsSource = Rates;
    }

    /// <summary>
    /// Only stores the new date. GetRates is not called here, so rates already loaded stay as they
    /// are until a room is picked again.
    /// </summary>
    void ArriveClicked(object sender, DateChangedEventArgs e)
    {
        pickerArrive.Date = e.NewDate;
    }
    void DepartClicked(object sender, DateChangedEventArgs e)
    {
        pickerDepart.Date = e.NewDate;
    }
}
