/*
 * Runs a booking search and turns the XML reply into rows a view can bind to. The constructor
 * starts GetData without waiting, so the object is returned before any results arrive. GetData
 * asks Igemsdata.Search for XML and shows an alert on any of three error replies. Otherwise it
 * puts the record total into ResultsCount and builds one BookingItems for each SearchResults
 * element, with dates formatted for display. The properties raise PropertyChanged so a bound view
 * updates once the fetch finishes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Xml;
using galbedex.Models;
using Microsoft.Maui.Controls;

namespace galbedex.ViewModels
{
    public class SearchViewModel : INotifyPropertyChanged
    {

        private bool _visibleCount;
        private string _resultsCount;

        private bool _isLoading;

        public event PropertyChangedEventHandler PropertyChanged;


        public ObservableCollection<BookingItems> Items { get; set; } = new();

        public SearchViewModel(string SearchText)
        {
            GetData(SearchText);
        }
        public async void GetData(string SearchText)
        {

            // A fresh collection is assigned on each call, so a repeated search does not add to
            // earlier rows.
            Items = new ObservableCollection<BookingItems>();

            string sresult = await Igemsdata.Search(SearchText);

            if (sresult == "connerror" || sresult == "servererror" || sresult == "unauthorised")
            {
                // The alert is not awaited, and returning here leaves Items as the empty
                // collection made above.
                _ = Application.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(sresult), "OK");
                return;
            }


            XmlDocument doc = new XmlDocument();
            doc.LoadXml(sresult);

            XmlNodeList rcount = doc.GetElementsByTagName("recordcount");
            long rtotal = 0;
            // If there are several recordcount elements, the last one's total wins; with none, the
            // total stays 0 and the zero-results branch runs.
            foreach (XmlNode res in rcount)
            {
                rtotal = Int64.Parse(res.SelectSingleNode("total").InnerText);
            }

            // Both branches show the count, but only a nonzero total reads the SearchResults
            // elements, so a zero total leaves Items empty.
            if (rtotal == 0)
            {
                VisibleCount = true;
                ResultsCount = "0 results";
            }
            else
            {

                VisibleCount = true;
                ResultsCount = rtotal.ToString() + " results";

                XmlNodeList inf = doc.GetElementsByTagName("SearchResults");



                foreach (XmlNode info in inf)
                {

                    string sid = info.SelectSingleNode("ID").InnerText;
                    // Firstname is read with a null check, so a missing one gives the surname
                    // followed by a comma and a space; the other fields are read without one.
                    string ssurname = info.SelectSingleNode("Surname").InnerText + ", " + info.SelectSingleNode("Firstname")?.InnerText;
                    string sbooking = info.SelectSingleNode("BookingRef").InnerText;
                    // Text without an offset is read as UTC, like text ending in Z, so a date-only
                    // value shows its own day whatever the device's time zone.
                    DateTime checkindt = DateTime.Parse(info.SelectSingleNode("Arrive").InnerText, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                    DateTime checkoutdt = DateTime.Parse(info.SelectSingleNode("Depart").InnerText, null, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                    string sstatus = info.SelectSingleNode("status").InnerText;

                    // Formats as a two-digit day, the current culture's abbreviated month name and
                    // a four-digit year.
                    string checkin = checkindt.ToString("dd MMM yyyy");
                    string checkout = checkoutdt.ToString("dd MMM yyyy");

                    BookingItems itm = new()
                    {
                        Id = sid,
                        Surname = ssurname,
                        BookingRef = sbooking,
                        Arrive = checkin,
                        Depart = checkout,
                        BookingStatus = sstatus
                    };

                    Items.Add(itm);





                }

            }
        }

        public bool VisibleCount
        {
            get => _visibleCount;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _visibleCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleCount)));
            }
        }

        public string ResultsCount
        {
            get => _resultsCount;
            set
            {
                _resultsCount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ResultsCount)));
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            // Only this class can set it; the setter notifies bindings in the same way as the
            // other properties.
            private set
            {
                _isLoading = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
            }
        }

    }
}
