/*
 * Fetches rate records for a date, rate plan and day period through Igemsdata.Rates and parses
 * each "Rates" XML element into a RatesItems. Missing stay-rule fields get the defaults "0" or
 * "No". The items are gathered in a temporary list, copied into a new ItemsRates collection, and
 * then announced with a property-change notification. A sentinel error response shows an alert and
 * returns before ItemsRates is touched.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using galbedex.Models;
using System.Net.Http;


namespace galbedex.ViewModels
{
    /// <summary>
    /// Deriving from ContentPage makes this a bindable object, which is where the OnPropertyChanged
    /// call at the end comes from.
    /// </summary>
    public class RatesViewModel : ContentPage 
    {
        /// <summary>
        /// This stays null until the first successful GetData. Each call replaces it with a new
        /// collection instead of clearing it, so bound views pick it up only through the final
        /// notification.
        /// </summary>
        public ObservableCollection<RatesItems> ItemsRates { get; set; }

        /// <summary>
        /// Because this is async void, callers cannot await it. ItemsRates is ready only once the
        /// notification at the end has been raised.
        /// </summary>
        public async void GetData(DateTime RateDate, string RatePlanName, string DayPeriod)
        {
            string response = await Igemsdata.Rates(RateDate, RatePlanName, DayPeriod);

            // Only these three strings count as failure, and any other response is parsed as XML.
            // CommonCode.ConnError turns the code into the alert text.
            if (response == "connerror" || response == "servererror" || response == "unauthorised")
            {
                // The alert is not awaited, so the method returns at once while the alert is still
                // showing.
                Application.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(response), "OK");
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();

            // LoadXml throws XmlException when the response is not well-formed XML.
            xmlDoc.LoadXml(response);

            // This matches "Rates" elements at any depth, in document order.
            XmlNodeList xnList = xmlDoc.GetElementsByTagName("Rates");

            ItemsRates = new ObservableCollection<RatesItems>();

            List<RatesItems> tempRatesItems = new List<RatesItems>(); 

            string minimumstay_arrival, minimumstay, maximumstay_arrival, maximumstay, exactstay_arrival, exactstay, closed_on_arrival, closed_on_departure, closed_room, percentage;
            // This variable is declared outside the loop but reassigned on every pass, so no value
            // carries over between records.
            int maxoccupancy = 1;
            string ratestring;

            foreach (XmlNode xn in xnList)
            {
                // SelectSingleNode returns null for a missing child, and the null-conditional
                // turns that into a null string, which the default then replaces. An element that
                // is present but empty yields "" and keeps it, because the default applies only to
                // null.
                minimumstay_arrival = xn.SelectSingleNode("minimumstay_arrival")?.InnerText;
                if (minimumstay_arrival == null)
                {
                    minimumstay_arrival = "0";
                }
                minimumstay = xn.SelectSingleNode("minimumstay")?.InnerText;
                if (minimumstay == null)
                {
                    minimumstay = "0";
                }
                maximumstay_arrival = xn.SelectSingleNode("maximumstay_arrival")?.InnerText;
                if (maximumstay_arrival == null)
                {
                    maximumstay_arrival = "0";
                }
                maximumstay = xn.SelectSingleNode("maximumstay")?.InnerText;
                if (maximumstay == null)
                {
                    maximumstay = "0";
                }
                exactstay_arrival = xn.SelectSingleNode("exactstay_arrival")?.InnerText;
                if (exactstay_arrival == null)
                {
                    exactstay_arrival = "0";
                }
                exactstay = xn.SelectSingleNode("exactstay")?.InnerText;
                if (exactstay == null)
                {
                    exactstay = "0";
                }
                // The three closed flags default to "No" instead of "0".
                closed_on_arrival = xn.SelectSingleNode("closed_on_arrival")?.InnerText;
                if (closed_on_arrival == null)
                {
                    closed_on_arrival = "No";
                }
                closed_on_departure = xn.SelectSingleNode("closed_on_departure")?.InnerText;
                if (closed_on_departure == null)
                {
                    closed_on_departure = "No";
                }
                closed_room = xn.SelectSingleNode("closed_room")?.InnerText;
                if (closed_room == null)
                {
                    closed_room = "No";
                }
                percentage = xn.SelectSingleNode("percentage")?.InnerText;
                if (percentage == null)
                {
                    percentage = "0";
                }

                // A missing max_occupancy gives 0, "3" gives 3, and text that is not an integer
                // throws FormatException.
                maxoccupancy = Convert.ToInt32(xn.SelectSingleNode("max_occupancy")?.InnerText);

                // RateString and from_date get no default and stay null when absent.
                ratestring = xn.SelectSingleNode("RateString")?.InnerText;

                string from_date = xn.SelectSingleNode("from_date")?.InnerText;

                // Room_rate joins four lines of text. For example, room_rate 500, child_rate 250,
                // infant_rate 0 and no percentage give "500\nChild rate:  250\nInfant rate:
                // 0\nRate Adjustment:  0%". A missing rate leaves its label followed by nothing.
                tempRatesItems.Add(new RatesItems
                {
                    ID = xn.SelectSingleNode("ID")?.InnerText,
                    Room_rate = xn.SelectSingleNode("room_rate")?.InnerText + "\nChild rate:  " + xn.SelectSingleNode("child_rate")?.InnerText + "\nInfant rate:  " + xn.SelectSingleNode("infant_rate")?.InnerText + "\nRate Adjustment:  " + percentage + "%",
                    ChildRate = xn.SelectSingleNode("child_rate")?.InnerText,
                    InfantRate = xn.SelectSingleNode("infant_rate")?.InnerText,
                    From_date = from_date,
                    Room_level = xn.SelectSingleNode("room_level")?.InnerText,
                    Percentage = percentage,
                    Minimumstay_arrival = minimumstay_arrival,
                    Minimumstay = minimumstay,
                    Maximumstay_arrival = maximumstay_arrival,
                    Maximumstay = maximumstay,
                    Exactstay_arrival = exactstay_arrival,
                    Exactstay = exactstay,
                    Closed_on_arrival = closed_on_arrival,
                    Closed_on_departure = closed_on_departure,
                    Closed_room = closed_room,
                    MaxOccupancy = maxoccupancy,
                    RateString = ratestring

                });

            }

            // The records are copied in document order.
            foreach (RatesItems rm in tempRatesItems)
            {
                ItemsRates.Add(rm);
            }

            // This notification is needed because ItemsRates was replaced. Without it, bindings
            // would keep showing the old collection.
            OnPropertyChanged("ItemsRates");

        }
    }
}
