/*
 * Backs the new and edit booking page with a single BookingItems record plus the current picker
 * selections. FetchBooking loads an existing reservation. It stores App.GuestRoomID, gets XML from
 * Igemsdata.Booking, merges guest fields from BookingDetails and room fields from BookedRooms into
 * one record, and then signals that Bookingrecord changed. NewBooking instead builds a default
 * provisional one-night record for a given start date and room. Each call replaces both
 * Bookingrecord and Item with new collections. The picker lists and Selected properties are plain
 * fields that raise no change notification themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml;
using galbedex.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;


namespace galbedex.ViewModels
{
    /// <summary>
    /// Because the class inherits ContentPage, OnPropertyChanged and the PropertyChanged event come
    /// from BindableObject.
    /// </summary>
    public class NewBookingPageViewModel : ContentPage,INotifyPropertyChanged
    {
        /// <summary>
        /// A staging list that receives exactly one record per call before that record is copied
        /// into Bookingrecord.
        /// </summary>
        private List<BookingItems> Item;
        private ObservableCollection<string> agents;
        private ObservableCollection<string> countries;
        private ObservableCollection<string> states;
        private ObservableCollection<string> roomnames;
        private ObservableCollection<string> roomtypes;
        public ObservableCollection<BookingItems> Bookingrecord { get; set; }
        private string roomName;
        private DateTime fromDate;
        private string selectedstate;
        private string selectedagent;
        private string selectedcountry;
        private string selectedroomname;
        private string selectedroomtype;
        private string selectedrate;

        internal async Task FetchBooking(string resID,string GuestRoomID)
        {
            App.GuestRoomID = GuestRoomID;

            // The returned task is waited on with .Result inside Task.Run, so the blocking wait
            // happens on a pool thread while the caller still awaits.
            string result =await Task.Run(() => Igemsdata.Booking(resID).Result);
            if (result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                await App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();

            xmlDoc.LoadXml(result);
            XmlNodeList xmllist = xmlDoc.GetElementsByTagName("BookingDetails");

            Bookingrecord = new ObservableCollection<BookingItems>();
            Item = new List<BookingItems>();

            // Fields start as empty strings, so a detail missing from the XML stays "". The
            // exception is a value assigned straight from a ?. read below, which becomes null when
            // its element is absent.
            string surname = "", agentname = "",country = "",fname = "",email="",tel="",cell="",status="",discount="",arrive="",depart="",rate="",room="",roomtype="";

            double adults = 0, children = 0, infants = 0;
            // With several BookingDetails elements, a non-blank value in a later element
            // overwrites an earlier one, but a blank value keeps it; for example, Surname "X"
            // followed by "" leaves "X".
            foreach (XmlNode item in xmllist)
            {
                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("Surname")?.InnerText))
                {
                    surname = item.SelectSingleNode("Surname")?.InnerText;
                }
                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("AgentName")?.InnerText))
                {
                    agentname = item.SelectSingleNode("AgentName")?.InnerText;
                }
                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("Country")?.InnerText))
                {
                    country = item.SelectSingleNode("Country")?.InnerText;
                }
                if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("Firstname")?.InnerText))
                {
                    fname = item.SelectSingleNode("Firstname")?.InnerText;
                }

                // The contact elements are looked up by the lower-case names email, tel and cell.
                if (item.SelectSingleNode("email") != null)
                {
                    if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("email")?.InnerText))
                    {
                        email = item.SelectSingleNode("email")?.InnerText;
                    }
                }

                if (item.SelectSingleNode("tel") != null)
                {
                    if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("tel")?.InnerText))
                    {
                        tel = item.SelectSingleNode("tel")?.InnerText;
                    }
                }

                if (item.SelectSingleNode("cell") != null)
                {
                    if (!string.IsNullOrWhiteSpace(item.SelectSingleNode("cell")?.InnerText))
                    {
                        cell = item.SelectSingleNode("cell")?.InnerText;
                    }
                }

                // Status and Discount are copied even when they are blank or absent, so the last
                // element's value wins, even if it is null.
                status = item.SelectSingleNode("status")?.InnerText;
                discount = item.SelectSingleNode("Discount")?.InnerText;

                // Seeds the status, agent and country pickers from the values loaded so far.
                SelectedState = status;
                SelectedAgent = agentname;
                SelectedCountry = country;
            }

            // When GuestRoomID is "0", every element overwrites arrive and depart with its own
            // dates and resets rate, guest counts and room to defaults, so the last element's
            // dates remain. Otherwise only the element whose ID equals GuestRoomID is used.
            foreach (XmlNode item in xmlDoc.GetElementsByTagName("BookedRooms"))
            {
                string grid=item.SelectSingleNode("ID")?.InnerText;
                if (GuestRoomID == "0")
                {
                    arrive = item.SelectSingleNode("RoomArrive")?.InnerText;
                    depart = item.SelectSingleNode("RoomDepart")?.InnerText;
                    rate = Convert.ToDecimal("0.00").ToString("N2");

                    adults = 2;
                    children = 0;
                    infants = 0;
                    room = "-select-";
                    roomtype = "-select-";
                }
                else if(grid==GuestRoomID)
                {
                    arrive = item.SelectSingleNode("RoomArrive")?.InnerText;
                    depart = item.SelectSingleNode("RoomDepart")?.InnerText;
                    // Rate must parse as an invariant decimal ("95.50"); a missing node gives null,
                    // which Convert.ToDecimal turns into 0.
                    rate = Convert.ToDecimal(item.SelectSingleNode("Rate")?.InnerText, CultureInfo.InvariantCulture).ToString("N2");

                    // The adults, children and infants elements must exist and parse as numbers in
                    // the current culture, or FetchBooking throws.
                    adults = double.Parse(item.SelectSingleNode("adults").InnerText);
                    children = double.Parse(item.SelectSingleNode("children").InnerText);
                    infants = double.Parse(item.SelectSingleNode("infants").InnerText);
                    room = item.SelectSingleNode("Room")?.InnerText;
                    roomtype = item.SelectSingleNode("RoomType")?.InnerText;

                    // Only a matched room seeds the room pickers; in the "0" case the room
                    // selections keep their earlier values.
                    SelectedRoomName =room;
                    SelectedRoomType = roomtype;
                }
            }

            // Exactly one record is built from the merged values. When neither element list was
            // found, it holds the empty strings and zero counts set above.
            Item.Add(new BookingItems {Surname= surname,Forename= fname,Agent= agentname,Country= country,Email= email, Telephone= tel,Mobile=cell,BookingStatus =status,

            Discount=discount,Arrive= arrive,Depart= depart,Rate= rate,Adults= adults, Children= children, Infants= infants, RoomName= room, RoomType= roomtype,});

            foreach (BookingItems item in Item)
            {
                Bookingrecord.Add(item);
            }

            // Bookingrecord was reassigned above, so this notification is what makes bindings pick
            // up the new collection.
            OnPropertyChanged("Bookingrecord");
        }

        /// <summary>
        /// Builds a blank provisional booking. Arrival is fromdate and departure is the next day,
        /// both formatted dd MMM yyyy. It uses room roomname, agent (Private), country Unknown, 2
        /// adults and rate 0.00.
        /// </summary>
        internal void NewBooking(DateTime fromdate,string roomname)
        {
            DateTime rdate = fromdate.AddDays(1);
           

            Bookingrecord = new ObservableCollection<BookingItems>();
            Item = new List<BookingItems>();
            
            Item.Add(new BookingItems
            {
                Surname = "", Forename = "", Agent = "(Private)", Country = "Unknown", Email = "", Telephone = "", Mobile = "", BookingStatus = "Provisional",Discount = "0",Arrive = fromdate.ToString("dd MMM yyyy"),Depart = rdate.ToString("dd MMM yyyy"),Rate = "0.00", Adults = 2, Children = 0, Infants = 0, RoomName = roomname, RoomType = "-select-",
            });
            foreach (BookingItems item in Item)
            {
                Bookingrecord.Add(item);
            }

                OnPropertyChanged("Bookingrecord");

            // These picker selections mirror the Country, Agent and BookingStatus defaults written
            // into the record.
            SelectedCountry = "Unknown";
            SelectedAgent = "(Private)";
            SelectedState = "Provisional";
        }

        /// <summary>
        /// Nothing in this class fills these picker source lists, so they stay null until something
        /// else assigns them.
        /// </summary>
        public ObservableCollection<string> Agents
        {
            get
            {
                return this.agents;
            }
            set
            {
                this.agents = value;
            }
        }

        public ObservableCollection<string> Countries
        {
            get
            {
                return this.countries;
            }
            set
            {
                this.countries = value;
            }
        }
        public ObservableCollection<string> States
        {
            get
            {
                return this.states;
            }
            set
            {
                this.states = value;
            }
        }
        public ObservableCollection<string> RoomNames
        {
            get
            {
                return this.roomnames;
            }
            set
            {
                this.roomnames = value;
            }
        }
        public ObservableCollection<string> RoomTypes
        {
            get
            {
                return this.roomtypes;
            }
            set
            {
                this.roomtypes = value;
            }
        }
        
        public string RoomName
        {
            get { return roomName; }
            set { roomName = value; }
        }
        public DateTime FromDate
        {
            get { return fromDate; }
            set { fromDate = value; }
        }

        /// <summary>
        /// Set by FetchBooking and NewBooking to seed the matching picker.
        /// </summary>
        public string SelectedState
        {
            get { return selectedstate; }
            set { selectedstate = value; }
        }

         public string SelectedAgent
        {
            get { return selectedagent; }
            set { selectedagent = value; }
        }

         public string SelectedCountry
        {
            get { return selectedcountry; }
            set { selectedcountry = value; }
        }
         
         public string SelectedRoomName
        {
            get { return selectedroomname; }
            set { selectedroomname = value; }
        }

         public string SelectedRoomType
         {
             get { return selectedroomtype; }
             set { selectedroomtype = value; }
         }

         public string SelectedRate
         {
             get { return selectedrate; }
             set { selectedrate = value; }
         }
    }
}
