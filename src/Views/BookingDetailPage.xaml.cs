/*
 * Loads one booking from the server as XML and shows it: a header item, a rooms list, guest and
 * agent account ledgers with their balance totals, and check-in and check-out switches. It then
 * selects the requested tab and binds the page to itself. GetData is started from the constructor
 * only when App.NetworkStatus is true. It stores the reservation id in App.resID, which the note
 * savers, the invoice request, the switch handler and the room navigation later read. Saving a
 * note pushes a fresh copy of this page, opened on that note's tab, instead of refreshing this
 * one. Edit actions are refused for the "staff" role and otherwise open NewBookingPage or
 * NewEntryPage.
 */
using galbedex.Models;
using Syncfusion.Maui.TabView;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Text;

namespace galbedex.Views
{
    public partial class BookingDetailPage : ContentPage
    {
        #region -----   ABSTRACT OBJECTS   -----

        /// <summary>
        /// Stays null until GetData gets past the network check and the server reply, which is why
        /// later reads go through Item?.
        /// </summary>
        public BookingItems Item { get; set; }
        /// <summary>
        /// These public collections are what the page's bindings read once BindingContext is set at
        /// the end of GetData. Each load replaces them with new instances rather than clearing
        /// them.
        /// </summary>
        public ObservableCollection<Rooms> Rooms { get; set; }
        public ObservableCollection<GuestAccount> GuestAccount { get; set; }
        public ObservableCollection<AgentAccount> AgentAccount { get; set; }

        /// <summary>
        /// Staging lists: GetData fills each one completely from the XML and only then copies it
        /// into the matching ObservableCollection.
        /// </summary>
        private List<Rooms> rooms;
        private List<GuestAccount> guestaccount;
        private List<AgentAccount> agentaccount;

        #endregion ------------------------------------

        #region -----   CONSTRUCTOR   -----
        /// <summary>
        /// ActiveView is the tab index selected after loading. GetData is async void and cannot be
        /// awaited here, so the constructor returns and the page appears before any data arrives.
        /// </summary>
        public BookingDetailPage(string resID, int ActiveView)
        {
            InitializeComponent();
            // When offline the alert is not awaited and GetData never runs, so the page stays
            // empty with no BindingContext.
            if (!App.NetworkStatus)
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
                GetData(resID, ActiveView);
        }

        /// <summary>
        /// Runs the whole load in order: request, error check, XML parse, header fields, rooms,
        /// guest ledger, agent ledger, tab selection, and binding last.
        /// </summary>
        public async void GetData(string resID, int ActiveView)
        {
            Title = App.Title;
            // Set before the request, so later handlers on this page target this booking even if
            // the load fails.
            App.resID = resID;

            string result = await Igemsdata.Booking(resID);
            // Only these three strings are treated as failures. Any other reply goes to LoadXml,
            // which throws on text that is not well-formed XML.
            if (result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(result);

            XmlNodeList nodeList;
            nodeList = doc.GetElementsByTagName("BookingDetails");
            // Optional fields are copied only when their element has non-whitespace text, so blank
            // or missing ones keep whatever BookingItems starts with. If several BookingDetails
            // elements exist, later ones overwrite earlier ones field by field.
            Item = new BookingItems();

            foreach (XmlNode node in nodeList)
            {
                if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("Surname")?.InnerText))
                    Item.Surname = node.SelectSingleNode("Surname")?.InnerText;

                if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("AgentName")?.InnerText))
                    Item.Agent = node.SelectSingleNode("AgentName")?.InnerText;

                if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("Country")?.InnerText))
                    Item.Country = node.SelectSingleNode("Country")?.InnerText;

                if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("Firstname")?.InnerText))
                    Item.Forename = node.SelectSingleNode("Firstname")?.InnerText;

                // Email, tel, cell, TheirRef, Notes, OfficeNotes and MemoInfo follow the same rule
                // as the fields above: blank text is ignored.
                if (node.SelectSingleNode("email") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("email")?.InnerText))
                        Item.Email = node.SelectSingleNode("email")?.InnerText;

                if (node.SelectSingleNode("tel") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("tel")?.InnerText))
                        Item.Telephone = node.SelectSingleNode("tel")?.InnerText;

                if (node.SelectSingleNode("cell") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("cell")?.InnerText))
                        Item.Mobile = node.SelectSingleNode("cell")?.InnerText;

                if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("BookingRef")?.InnerText))
                    Item.BookingRef = node.SelectSingleNode("BookingRef")?.InnerText;

                if (node.SelectSingleNode("TheirRef") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("TheirRef")?.InnerText))
                        Item.TheirRef = node.SelectSingleNode("TheirRef")?.InnerText;

                // Unlike most fields, status is assigned even when missing, so it becomes null if
                // the element is absent.
                Item.BookingStatus = node.SelectSingleNode("status")?.InnerText;

                if (node.SelectSingleNode("Notes") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("Notes")?.InnerText))
                        Item.PublicNotes = node.SelectSingleNode("Notes")?.InnerText;

                if (node.SelectSingleNode("OfficeNotes") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("OfficeNotes")?.InnerText))
                        Item.OfficeNotes = node.SelectSingleNode("OfficeNotes")?.InnerText;

                if (node.SelectSingleNode("MemoInfo") != null)
                    if (!String.IsNullOrWhiteSpace(node.SelectSingleNode("MemoInfo")?.InnerText))
                        Item.Tasks = node.SelectSingleNode("MemoInfo")?.InnerText;

                // Discount is also assigned unconditionally and may be null or empty.
                Item.Discount = node.SelectSingleNode("Discount")?.InnerText;

                // Convert.ToBoolean gives false for a missing node (null) and accepts
                // "True"/"False" in any case; any other text throws FormatException. Setting
                // IsToggled raises the switch's Toggled event, so SwitchChecked is detached while
                // the stored values are shown and does not post them back half set.
                SwitchIn.Toggled -= SwitchChecked;
                SwitchOut.Toggled -= SwitchChecked;
                SwitchIn.IsToggled = Convert.ToBoolean(node.SelectSingleNode("CheckedIn")?.InnerText);
                SwitchOut.IsToggled = Convert.ToBoolean(node.SelectSingleNode("CheckedOut")?.InnerText);
                SwitchIn.Toggled += SwitchChecked;
                SwitchOut.Toggled += SwitchChecked;
            }

            // rooms
            Rooms = new ObservableCollection<Rooms>();

            // Each BookedRooms element must contain RoomArrive, RoomDepart, Rate, ID, RoomType,
            // adults, children and infants. Only Room is read with ?., so any other missing child
            // throws and stops the rest of the load.
            nodeList = doc.GetElementsByTagName("BookedRooms");
            rooms = new List<Rooms>();

            foreach (XmlNode node in nodeList)
            {
                // Rate is parsed with the invariant culture and shown with two decimals in the
                // device culture. For example, "1250.5" becomes 1250.5 and shows as "1,250.50"
                // under an English culture.
                rooms.Add(new Rooms
                {
                    Room = node.SelectSingleNode("Room")?.InnerText,
                    RoomArrive = node.SelectSingleNode("RoomArrive").InnerText,
                    RoomDepart = node.SelectSingleNode("RoomDepart").InnerText,
                    Rate = Convert.ToDecimal(node.SelectSingleNode("Rate").InnerText, System.Globalization.CultureInfo.InvariantCulture).ToString("N2"),
                    ID = node.SelectSingleNode("ID").InnerText,
                    RoomType = node.SelectSingleNode("RoomType").InnerText,
                    Adults = node.SelectSingleNode("adults").InnerText,
                    Children = node.SelectSingleNode("children").InnerText,
                    Infants = node.SelectSingleNode("infants").InnerText
                });
            }
            // Rows are added one at a time, so each Add raises its own change notification on the
            // bound collection.
            foreach (var room in rooms)
            {
                Rooms.Add(room);
            }

            // guest account
            nodeList = doc.GetElementsByTagName("GuestEntry");
            // GetElementsByTagName returns an empty list rather than null, so this block runs and
            // creates an empty collection even when the booking has no guest entries.
            if (nodeList != null)
            {
                GuestAccount = new ObservableCollection<GuestAccount>();

                guestaccount = new List<GuestAccount>();
                foreach (XmlNode node in nodeList)
                {
                    // A Charge element with empty text marks a payment, and the Payment value is
                    // shown. A missing Charge element yields null, not "", so it takes the charge
                    // branch with a null amount. In both branches the amount is stored in Payment,
                    // and EntryLabel tells them apart.
                    if (node.SelectSingleNode("Charge")?.InnerText == "")
                        guestaccount.Add(new GuestAccount
                        {
                            EntryDate = node.SelectSingleNode("EntryDate")?.InnerText,
                            Description = node.SelectSingleNode("Description")?.InnerText,
                            EntryLabel = "payment",
                            Payment = node.SelectSingleNode("Payment")?.InnerText,
                            EntryId = node.SelectSingleNode("EntryId")?.InnerText,
                            EntryType = node.SelectSingleNode("EntryType")?.InnerText
                        });
                    else
                        guestaccount.Add(new GuestAccount
                        {
                            EntryDate = node.SelectSingleNode("EntryDate")?.InnerText,
                            Description = node.SelectSingleNode("Description")?.InnerText,
                            EntryLabel = "charge",
                            Payment = node.SelectSingleNode("Charge")?.InnerText,
                            EntryId = node.SelectSingleNode("EntryId")?.InnerText,
                            EntryType = node.SelectSingleNode("EntryType")?.InnerText
                        });
                }

                foreach (var entry in guestaccount)
                {
                    GuestAccount.Add(entry);
                }

                // The totals are read by attribute position, not by name: first charges, second
                // payments, third balance. The XML must keep that order. With fewer than three
                // attributes, Item returns null and reading .Value throws. If there are several
                // guestbalances elements, the last one wins.
                nodeList = doc.GetElementsByTagName("guestbalances");
                foreach (XmlNode node in nodeList)
                {
                    GuestCharges.Text = node.Attributes.Item(0).Value;
                    GuestPayments.Text = node.Attributes.Item(1).Value;
                    GuestBalance.Text = node.Attributes.Item(2).Value;
                }
            }

            // agent account
            nodeList = doc.GetElementsByTagName("AgentEntry");
            // The agent ledger is built exactly like the guest ledger, from AgentEntry elements.
            if (nodeList != null)
            {
                AgentAccount = new ObservableCollection<AgentAccount>();

                agentaccount = new List<AgentAccount>();
                foreach (XmlNode node in nodeList)
                {
                    // Same rule as the guest ledger: empty Charge text means a payment, and a
                    // missing Charge element means a charge with a null amount.
                    if (node.SelectSingleNode("Charge")?.InnerText == "")
                        agentaccount.Add(new AgentAccount
                        {
                            EntryDate = node.SelectSingleNode("EntryDate")?.InnerText,
                            Description = node.SelectSingleNode("Description")?.InnerText,
                            EntryLabel = "payment",
                            Payment = node.SelectSingleNode("Payment")?.InnerText,
                            EntryId = node.SelectSingleNode("EntryId")?.InnerText,
                            EntryType = node.SelectSingleNode("EntryType")?.InnerText
                        });
                    else
                        agentaccount.Add(new AgentAccount
                        {
                            EntryDate = node.SelectSingleNode("EntryDate")?.InnerText,
                            Description = node.SelectSingleNode("Description")?.InnerText,
                            EntryLabel = "charge",
                            Payment = node.SelectSingleNode("Charge")?.InnerText,
                            EntryId = node.SelectSingleNode("EntryId")?.InnerText,
                            EntryType = node.SelectSingleNode("EntryType")?.InnerText
                        });
                }

                foreach (var entry in agentaccount)
                {
                    AgentAccount.Add(entry);
                }

                // The positional order is the same as for guestbalances: charges, payments,
                // balance.
                nodeList = doc.GetElementsByTagName("agentbalances");
                foreach (XmlNode node in nodeList)
                {
                    AgentCharges.Text = node.Attributes.Item(0).Value;
                    AgentPayments.Text = node.Attributes.Item(1).Value;
                    AgentBalance.Text = node.Attributes.Item(2).Value;
                }
            }

            // The save handlers reopen the page with indexes 4, 5 and 6, so those tabs must hold
            // the public note, office note and task editors in that order.
            BookingTabView.SelectedIndex = ActiveView;

            // Bound last, so the bindings first read the collections after they are filled.
            BindingContext = this;

        }

        /// <summary>
        /// Handles a tap on a room row. The sender's BindingContext is the Rooms object for that
        /// row.
        /// </summary>
        async void OnItemSelected(object sender, EventArgs args)
        {
            if (!App.NetworkStatus)
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
            {
                if (App.roleid == "staff")
                {
                    await DisplayAlertAsync("Denied", "This option is not permitted.", "OK");
                    return;
                }

                var item = (Rooms)((BindableObject)sender).BindingContext;

                // Opens the room for editing by its ID. The blank string and today's date are
                // passed as they stand to NewBookingPage.
                await Navigation.PushAsync(new NewBookingPage(App.resID, item.ID, "EDIT", "", DateTime.Today));

            }
        }

        /// <summary>
        /// Sends the public note text with the "publicnote" type. On success it pushes a new detail
        /// page on tab 4, and this page stays beneath it on the navigation stack.
        /// </summary>
        async void SavePublic(object sender, EventArgs e)
        {
            if (!App.NetworkStatus)
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
            {
                string result = await Igemsdata.UpdateNotes("publicnote", PublicEdit.Text);
                if (result == "connerror" || result == "servererror" || result == "unauthorised")
                {
                    await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                    return;
                }

                await Navigation.PushAsync(new BookingDetailPage(App.resID, 4));
            }
        }

        /// <summary>
        /// Same flow as SavePublic, with the "officenote" type and tab 5.
        /// </summary>
        async void SaveOffice(object sender, EventArgs e)
        {
            if (!App.NetworkStatus)
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
            {
                string result = await Igemsdata.UpdateNotes("officenote", OfficeEdit.Text);
                if(result == "connerror" || result == "servererror" || result == "unauthorised")
                {
                    await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                    return;
                }

                await Navigation.PushAsync(new BookingDetailPage(App.resID, 5));
            }
        }

        /// <summary>
        /// Same flow as SavePublic, with the "officetask" type and tab 6.
        /// </summary>
        async void SaveTask(object sender, EventArgs e)
        {
            if (!App.NetworkStatus)
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
            {
                string result = await Igemsdata.UpdateNotes("officetask", TaskEdit.Text);
                if (result == "connerror" || result == "servererror" || result == "unauthorised")
                {
                    await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                    return;
                }

                await Navigation.PushAsync(new BookingDetailPage(App.resID, 6));
            }
        }

        /// <summary>
        /// The three document buttons share RequestInvoice and differ only in the type string they
        /// send.
        /// </summary>
        private void GuestInvoice(object sender, EventArgs e)
        {
            RequestInvoice("guest");
        }

        private void AgentInvoice(object sender, EventArgs e)
        {
            RequestInvoice("agent");
        }

        private void ReservationForm(object sender, EventArgs e)
        {
            RequestInvoice("reservationform");
        }

        /// <summary>
        /// Builds a small XML request naming the property, the booking in App.resID, the document
        /// type and the guest surname. Whatever string the server returns is appended to a fixed
        /// web address and opened with the system launcher.
        /// </summary>
        private async void RequestInvoice(string InvoiceType)
        {
            if (!App.NetworkStatus)
                DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
            {
                StringBuilder XMLstring = new StringBuilder();
                XMLstring.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                XMLstring.Append("<invoice>\r\n");
                XMLstring.Append("<property hotel_id=\"" + App.PropertyCode + "\" key=\"YOUR_API_KEY\"/>\r\n");
                XMLstring.Append("<resid>" + App.resID + "</resid>\r\n");
                XMLstring.Append("<invoicetype>" + InvoiceType + "</invoicetype>\r\n");
                // The surname is escaped because it is free text placed inside an XML element. The
                // other values are inserted as they are. A booking that failed to load has no Item,
                // and the name is left empty.
                XMLstring.Append("<invoicename>" + System.Security.SecurityElement.Escape(Item?.Surname) + "</invoicename>\r\n");
                XMLstring.Append("</invoice>\r\n");

                string result = await Igemsdata.RetrieveInvoice(Convert.ToString(XMLstring));
                if (result == "connerror" || result == "servererror" || result == "unauthorised")
                {
                    await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                    return;
                }

                // Any reply other than the three error strings is used as is as the last part of
                // the address.
                await Launcher.OpenAsync(new Uri("https://invoices.example/mobileinvoices/" + result));
            }
        }

        public static List<string> Recipients { set; get; }

        /// <summary>
        /// Opens a mail draft addressed to the booking's stored email field, which may hold several
        /// addresses.
        /// </summary>
        private async void EmailClicked(object sender, EventArgs e)
        {
            // Formatting through "{0}" turns a null email, or a booking that failed to load, into
            // "", so the list is never null.
            // Splitting on ';' with None keeps empty parts, so "a@x;b@y" gives two recipients and
            // "a@x;" gives "a@x" and "".
            List<string> result = string.Format("{0}", Item?.Email).Split(';', StringSplitOptions.None).ToList();

            await SendEmail(result);
        }

        /// <summary>
        /// The compose call can fail because the platform lacks email support or because of bad
        /// recipients. The specific FeatureNotSupportedException is caught first. Both alerts
        /// append the full exception text to the message.
        /// </summary>
        public async Task SendEmail(List<string> recipients)
        {
            try
            {
                await Microsoft.Maui.ApplicationModel.Communication.Email.ComposeAsync(
                    new EmailMessage
                    {
                        Subject = "Message from " + App.Title,
                        Body = "",
                        To = recipients
                    });
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                await DisplayAlertAsync("Info", "Email is not supported on this device.\n" + fbsEx, "OK");
            }
            catch (Exception ex)
            {
                await DisplayAlertAsync("Error", "An error occured. Please check the Guest email address and try again.\n" + ex, "OK");
            }
        }

        /// <summary>
        /// Opens NewBookingPage in "ADD" mode for the current booking, with "0" as the room id.
        /// </summary>
        private async void AddRoom(object sender, EventArgs e)
        {
            if (App.roleid == "staff")
            {
                await DisplayAlertAsync("Denied", "This option is not permitted.", "OK");
                return;
            }

            await Navigation.PushAsync(new NewBookingPage(App.resID, "0", "ADD", "", DateTime.Today));
        }

        /// <summary>
        /// The alert is not awaited, so the handler returns at once.
        /// </summary>
        private void ShowHelp(object sender, EventArgs e)
        {
            string message = "";
            message += "Tap a tab or swipe left/right to switch view.\n";
            message += "To edit booking details, go to Rooms and tap an item.\n";
            DisplayAlertAsync("Info", message, "OK");
        }

        /// <summary>
        /// The first NewEntryPage argument is false for the guest ledger and true for the agent
        /// ledger. A new entry is opened with id "0" and type "1".
        /// </summary>
        private async void AddGuestEntry(object sender, EventArgs e)
        {
            if (App.roleid == "staff")
            {
                await DisplayAlertAsync("Denied", "This option is not permitted.", "OK");
                return;
            }

            await Navigation.PushAsync(new NewEntryPage(false, "new", "0", "1"));
        }

        /// <summary>
        /// Opens the tapped guest ledger row for editing, using its own EntryId and EntryType.
        /// </summary>
        private async void OnGuestEntrySelected(object sender, EventArgs args)
        {
            if (App.roleid == "staff")
            {
                await DisplayAlertAsync("Denied", "This option is not permitted.", "OK");
                return;
            }

            var item = (GuestAccount)((BindableObject)sender).BindingContext;
            // Rows whose EntryId is "0" do not open. A row whose EntryId element is missing has
            // null here, which passes the test.
            if (item.EntryId != "0")
                await Navigation.PushAsync(new NewEntryPage(false, "edit", item.EntryId, item.EntryType));
        }

        /// <summary>
        /// Same as AddGuestEntry, but for the agent ledger.
        /// </summary>
        private async void AddAgentEntry(object sender, EventArgs e)
        {
            if (App.roleid == "staff")
            {
                await DisplayAlertAsync("Denied", "This option is not permitted.", "OK");
                return;
            }

            await Navigation.PushAsync(new NewEntryPage(true, "new", "0", "1"));
        }

        /// <summary>
        /// Same as OnGuestEntrySelected, but for the agent ledger.
        /// </summary>
        private async void OnAgentEntrySelected(object sender, EventArgs args)
        {
            if (App.roleid == "staff")
            {
                await DisplayAlertAsync("Denied", "This option is not permitted.", "OK");
                return;
            }

            var item = (AgentAccount)((BindableObject)sender).BindingContext;
            if (item.EntryId != "0")
                await Navigation.PushAsync(new NewEntryPage(true, "edit", item.EntryId, item.EntryType));
        }

        /// <summary>
        /// Fires for either switch and always sends both current states. Toggling check-in also
        /// resends the check-out value. When offline, the switch keeps its new position and nothing
        /// is posted.
        /// </summary>
        private async void SwitchChecked(object sender, ToggledEventArgs e)
        {
            if (!App.NetworkStatus)
                await DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
            else
            {
                StringBuilder XMLstring = new StringBuilder();
                XMLstring.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
                XMLstring.Append("<booking>");
                // bool.ToString gives "True" or "False", which Convert.ToBoolean in GetData reads
                // back.
                XMLstring.Append("<property hotel_id=\"" + App.PropertyCode + "\" ghid=\"" + App.PropertyID.ToString() + "\" " +
                    "resid=\"" + App.resID + "\" checkedin=\"" + SwitchIn.IsToggled.ToString() + "\" " +
                    "checkedout=\"" + SwitchOut.IsToggled.ToString() + "\" key=\"YOUR_API_KEY\"/>");
                XMLstring.Append("</booking>");
                // A failed update is reported and the switch is put back, with SwitchChecked
                // detached so nothing is posted again.
                string result = await Igemsdata.CheckedInOut(Convert.ToString(XMLstring));
                if (result == "connerror" || result == "servererror" || result == "unauthorised")
                {
                    await DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                    ((Switch)sender).Toggled -= SwitchChecked;
                    ((Switch)sender).IsToggled = !e.Value;
                    ((Switch)sender).Toggled += SwitchChecked;
                }
            }
        }
        #endregion ------------------------------------
    }
}
