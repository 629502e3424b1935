/*
 * Fetches the booking list as soon as the view model is built and fills Items for binding. The
 * constructor stops with an alert when App.NetworkStatus is false. Otherwise it starts GetData
 * without awaiting it, so Items starts empty and fills as the XML is parsed. If Igemsdata.Bookings
 * returns one of three error strings, GetData shows an alert and loads nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using galbedex.Models;
using Microsoft.Maui.ApplicationModel;

namespace galbedex.ViewModels
{
    public class BookingsViewModel : BaseViewModel
    {
        public ObservableCollection<BookingItems> Items { get; set; } = new ObservableCollection<BookingItems>();

        public BookingsViewModel()
        {
            if (!App.NetworkStatus)
            {
                App.Current.MainPage.DisplayAlertAsync("No Internet", "Please connect to the internet and try again.", "OK");
                return;
            }
            GetData();
        }

        private async void GetData()
        {
            string result = await Igemsdata.Bookings();

            if (result == "connerror" || result == "servererror" || result == "unauthorised")
            {
                await App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(result), "OK");
                return;
            }
          
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(result);

            // Each BookingsList element yields one row. A missing child leaves that field null
            // through the ?. reads. Items is not cleared first, so new rows are appended to
            // whatever it already holds.
            XmlNodeList xmllist = xmlDoc.GetElementsByTagName("BookingsList");
            foreach (XmlNode item in xmllist)
            {
                BookingItems record = new BookingItems();
                record.Id = item.SelectSingleNode("ID")?.InnerText;
                // A missing Surname gives ", Firstname" and a missing Firstname "Surname, ".
                record.Surname = item.SelectSingleNode("Surname")?.InnerText +", "+ item.SelectSingleNode("Firstname")?.InnerText ;
                record.BookingRef = item.SelectSingleNode("BookingRef")?.InnerText;
                record.Arrive = item.SelectSingleNode("Arrive")?.InnerText;
                record.Depart = item.SelectSingleNode("Depart")?.InnerText;
                // This element is looked up by the lower-case name "status", unlike the
                // capitalised names of the other children.
                record.BookingStatus = item.SelectSingleNode("status")?.InnerText;
                Items.Add(record);
            }
        }
    }
}
