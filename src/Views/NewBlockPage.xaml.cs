/*
 * Lets the user create or edit a room block, which is a booking that holds one room over a range
 * of nights. The constructor chooses the mode. Edit mode loads the booking from the server through
 * FetchBooking. New mode fills in a default description, the given room, and a single night
 * starting at FromDate. SendBooking validates the inputs, builds a booking XML document and sends
 * it, then opens the availability page. Edit mode stores the reservation and room-line ids in
 * App.resID and App.GuestRoomID, and later saves and deletes read them from there.
 */
namespace galbedex.Views
{
    public partial class NewBlockPage : ContentPage
    {
        public NewBlockPage(string resID, string GuestRoomID, string mode, string RoomName, DateTime FromDate)
        {
            InitializeComponent();
            Title = App.Title;  // On page title: Guesthouse Name

            // Define the Room Picker
            RoomPicker.ItemsSource = App.RoomNames;

            // Returning here skips setting the heading, the mode-specific fields and
            // BindingContext.
            if (!CommonCode.TestInternet())  // false if no internet connection
            {
                DisplayAlertAsync("Warning", "No internet connection.\nConnect and retry.", "OK");
                return;
            }

            if (mode == "EDIT")
            {
                BookingTitle.Text = "EDIT BLOCK";
                // The click handlers get no parameters, so SendBooking and DeleteBlock read the
                // reservation id from App later.
                App.resID = resID;
                // This call is not awaited, so the fields are filled after the constructor has
                // already returned.
                FetchBooking(resID, GuestRoomID);
            }
            else
            {
                BookingTitle.Text = "NEW BLOCK";
                DeleteButton.IsVisible = false;

                // Set dates and picker selection
                SurnameEdit.Text = "Blocked";

                // Formatting as "dd MMM yyyy" and parsing back drops the time of day, so 14:30 on
                // FromDate becomes midnight of that day.
                ArriveLabel.Date = Convert.ToDateTime(FromDate.ToString("dd MMM yyyy"));
                // Both pickers start on the same day, which the save step turns into a one-night
                // block.
                DepartLabel.Date = Convert.ToDateTime(FromDate.ToString("dd MMM yyyy"));

                RoomPicker.SelectedItem = RoomName;
            }

            BindingContext = this;
        }

        // Save booking data - button clicked
        async void SendBooking(System.Object sender, System.EventArgs e)
        {
            // Each failed check appends a line, so every problem shows in a single alert.
            String ErrorMsg = "";

            if (string.IsNullOrWhiteSpace(SurnameEdit.Text))
            { ErrorMsg = ErrorMsg + "Enter a Description.\n"; }

            DateTime Fromdate, Todate;
            Fromdate = Convert.ToDateTime(ArriveLabel.Date);
            Todate = Convert.ToDateTime(DepartLabel.Date);

            // Equal dates pass, because the depart picker holds the last blocked night and not the
            // checkout day.
            if (Todate < Fromdate)   // To date is less than from date.. ERROR
            { ErrorMsg = ErrorMsg + "From date cannot be after To date.\n"; }

            if (RoomPicker.SelectedItem == "-select-")   // No Room selected - ERROR
            { ErrorMsg = ErrorMsg + "Select a Room.\n"; }

            if (ErrorMsg != "")  // Errors exist.. don't save booking
            {
                await DisplayAlertAsync("Input Error", ErrorMsg, "OK");
                return;
            }

            // No errors... Build booking dataset
            String bookingType, PrevRef;

            // The mode is read back from the heading text the constructor set, so renaming those
            // headings changes which branch runs.
            if (BookingTitle.Text == "NEW BLOCK")
            {
                bookingType = "new";
                PrevRef = "0";
            }
            else // editing booking
            {
                bookingType = "modified";
                PrevRef = App.resID;
            }

            String ArrivalDate, DepartureDate;
            ArrivalDate = Convert.ToDateTime(ArriveLabel.Date).ToString("yyyy-MM-dd");

            // The server gets an exclusive departure, which is the last night plus one day. For
            // example, arrive on the 10th with the depart picker on the 10th sends arrive 10th and
            // depart 11th, one night. FetchBooking subtracts that day again.
            DepartureDate = Convert.ToDateTime(DepartLabel.Date).AddDays(1).ToString("yyyy-MM-dd");

            // Create XML data for booking
            System.Text.StringBuilder bookingDetails = new System.Text.StringBuilder();

            bookingDetails.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            bookingDetails.Append("<booking>");

            bookingDetails.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID + "\" user=\"" + App.Username + "\" key=\"API_KEY_PLACEHOLDER\"/>");
  
            bookingDetails.Append("<bookingtype>" + bookingType + "</bookingtype>");

            // for edited bookings only
            if (bookingType == "modified")
            {
                bookingDetails.Append("<prevref>" + PrevRef + "</prevref>");
                // This value comes from the BookedRooms ID that FetchBooking stored, not from the
                // constructor's GuestRoomID argument.
                bookingDetails.Append("<guestroomid>" + App.GuestRoomID + "</guestroomid>");
            }

            // Escape turns characters such as & and < into XML entities so the description keeps
            // the document well formed, and a null text is sent as empty.
            bookingDetails.Append("<surname>" + System.Security.SecurityElement.Escape((SurnameEdit.Text ?? "").Trim()) + "</surname>");
            bookingDetails.Append("<arrive>" + ArrivalDate + "</arrive>");
            bookingDetails.Append("<depart>" + DepartureDate + "</depart>");
            // The room is identified by the selected room name.
            bookingDetails.Append("<room room_id=\"" + RoomPicker.SelectedItem + "\"/>");

            bookingDetails.Append("</booking>");

            // Save to server
            string serverResponse = await Igemsdata.SaveBlock(Convert.ToString(bookingDetails));

            // Only the exact reply "true" counts as success, and any other text goes to ConnError
            // for the message.
            if (serverResponse == "true")
            {
                await Navigation.PushAsync(new AvailabilityPage());
            }
            else
            {
                await DisplayAlertAsync("Error", CommonCode.ConnError(serverResponse), "OK");
            }
        }

        // Edit mode - fetch the selected booking
        async void FetchBooking(string resID, string GuestRoomID)
        {
            string BookingData = await Igemsdata.Booking(resID);

            // Only these three error markers are caught, and any other reply is parsed as XML.
            if (BookingData == "connerror" || BookingData == "servererror" || BookingData == "unauthorised")
            {
                await DisplayAlertAsync("Error", CommonCode.ConnError(BookingData), "OK");
                return;
            }

            System.Xml.XmlDocument xmlResponse = new System.Xml.XmlDocument();
            xmlResponse.LoadXml(BookingData);

            // Extract data from XML
            foreach (System.Xml.XmlNode node in xmlResponse.GetElementsByTagName("BookingDetails"))
            {
                // A blank or missing Surname leaves the entry as it was instead of clearing it.
                if (!string.IsNullOrWhiteSpace(node.SelectSingleNode("Surname")?.InnerText))
                { SurnameEdit.Text = node.SelectSingleNode("Surname").InnerText; }

                // A non-blank GuestHouse replaces the page title that the constructor set from
                // App.Title.
                if (!string.IsNullOrWhiteSpace(node.SelectSingleNode("GuestHouse")?.InnerText))
                { Title = node.SelectSingleNode("GuestHouse").InnerText; }
            }

            // Each BookedRooms element overwrites the same fields, so when there are several, the
            // last one wins.
            foreach (System.Xml.XmlNode node in xmlResponse.GetElementsByTagName("BookedRooms"))
            {
                // SendBooking later reads this id for the guestroomid element.
                App.GuestRoomID = node.SelectSingleNode("ID").InnerText;

                ArriveLabel.Date = Convert.ToDateTime(node.SelectSingleNode("RoomArrive").InnerText);
                // Subtracting the day reverses the exclusive departure that SendBooking adds, so
                // the picker shows the last blocked night.
                DepartLabel.Date = Convert.ToDateTime(node.SelectSingleNode("RoomDepart").InnerText).AddDays(-1);

                // A missing Room element gives null through ?. rather than throwing.
                RoomPicker.SelectedItem = node.SelectSingleNode("Room")?.InnerText;
            }
        }

        // Delete block
        async void DeleteBlock(System.Object sender, System.EventArgs e)
        {
            bool answer = await DisplayAlertAsync("Confirm", "Do you want to delete the Block?", "Yes", "No");

            if (answer)
            {
                string serverResponse = await Igemsdata.DeleteBlock(App.resID);

                // Unlike SendBooking, any reply other than these three markers is treated as a
                // successful delete.
                if (serverResponse == "connerror" || serverResponse == "servererror" || serverResponse == "unauthorised")
                {
                    await DisplayAlertAsync("Error", CommonCode.ConnError(serverResponse), "OK");
                }
                else
                {
                    await Navigation.PushAsync(new AvailabilityPage());
                }
            }
        }

        // Arrive date changed
        void Arrive_DateSelected(System.Object sender, DateChangedEventArgs e)
        {
            // The same format-and-parse round trip as the constructor, which keeps only the
            // calendar day.
            DateTime dt = Convert.ToDateTime(e.NewDate);
            string x = dt.ToString("dd MMM yyyy");
            ArriveLabel.Date = Convert.ToDateTime(x);
        }
        // Depart date changed
        void Depart_DateSelected(System.Object sender, DateChangedEventArgs e)
        {
            DateTime dt = Convert.ToDateTime(e.NewDate);
            string x = dt.ToString("dd MMM yyyy");
            DepartLabel.Date = Convert.ToDateTime(x);
        }

        // Room
        private void RoomPickerClicked(object sender, EventArgs e)
        {
            // The sender is the picker that raised the event, and an index of -1 means nothing is
            // selected.
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;
            if (selectedIndex != -1)
            {
                RoomPicker.SelectedItem = (string)picker.ItemsSource[selectedIndex];
            }
        }
    }
}
