/*
 * Loads the bookings summary for a report date through Igemsdata.BookingsSummary and turns each
 * "Booking" XML element into a BookingsSummaryItems row. When at least one booking exists, it
 * appends a totals row read from the attributes of response/Totals. ItemsBookings is created once
 * and cleared on each call, so views stay bound to the same instance. A sentinel error response
 * shows an alert and leaves the earlier rows in place.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;
using galbedex.Models;
using System.Net.Http;

namespace galbedex.ViewModels
{
    /// <summary>
    /// BaseViewModel supplies the Title property set in the constructor.
    /// </summary>
    public class SummaryReportViewModel : BaseViewModel
    {
        /// <summary>
        /// This collection is created once and only cleared and refilled, never replaced, so no
        /// property-change notification is needed.
        /// </summary>
        public ObservableCollection<BookingsSummaryItems> ItemsBookings { get; set; } = new ObservableCollection<BookingsSummaryItems>();

        public DateTime PickerDate { get; set; }

        public SummaryReportViewModel()
        {
            Title = App.Title;
        }

        /// <summary>
        /// ReportDate is passed on as the caller's string, without parsing. Because this is async
        /// void, callers cannot await it.
        /// </summary>
        public async void GetRecords(string ReportDate)
        {
            string response = await Igemsdata.BookingsSummary(ReportDate);
            // On an error the awaited alert is shown and the method returns before Clear, so the
            // previous report stays visible.
            if (response == "connerror" || response == "servererror" || response == "unauthorised")
            {
                await App.Current.MainPage.DisplayAlertAsync("Error", CommonCode.ConnError(response), "OK");
                return;
            }

            XmlDocument xmlDoc = new XmlDocument();

            // LoadXml throws XmlException when the response is not well-formed. In that case the
            // collection also keeps its earlier rows.
            xmlDoc.LoadXml(response);

            XmlNodeList xnList = xmlDoc.GetElementsByTagName("Booking");

            // The collection is cleared before refilling so that repeated calls do not pile up
            // rows.
            ItemsBookings.Clear();

            // A totals row is added only when at least one Booking element came back.
            if (xnList.Count != 0)
            {
                foreach (XmlNode xn in xnList)
                {
                    // Element names are case-sensitive, and a missing element leaves its property
                    // null. Note that the levy element is read as lowercase "tourism_levy".
                    ItemsBookings.Add(new BookingsSummaryItems()
                    {
                        ID = xn.SelectSingleNode("ID")?.InnerText,
                        Arrive = xn.SelectSingleNode("Arrive")?.InnerText,
                        Depart = xn.SelectSingleNode("Depart")?.InnerText,
                        Entrydate = xn.SelectSingleNode("Entrydate")?.InnerText,
                        BookingRef = xn.SelectSingleNode("BookingRef")?.InnerText,
                        Surname = xn.SelectSingleNode("Surname")?.InnerText,
                        AgentName = xn.SelectSingleNode("AgentName")?.InnerText,
                        Commission = xn.SelectSingleNode("Commission")?.InnerText,
                        Discount = xn.SelectSingleNode("Discount")?.InnerText,
                        Rooms = xn.SelectSingleNode("Rooms")?.InnerText,
                        Days = xn.SelectSingleNode("Days")?.InnerText,
                        Rate = xn.SelectSingleNode("Rate")?.InnerText,
                        Gross = xn.SelectSingleNode("Gross")?.InnerText,
                        Disc = xn.SelectSingleNode("Disc")?.InnerText,
                        Comm = xn.SelectSingleNode("Comm")?.InnerText,
                        Net = xn.SelectSingleNode("Net")?.InnerText,
                        Expenses = xn.SelectSingleNode("Expenses")?.InnerText,
                        Tourism_levy = xn.SelectSingleNode("tourism_levy")?.InnerText,
                        Paid = xn.SelectSingleNode("Paid")?.InnerText,
                        Balance = xn.SelectSingleNode("Balance")?.InnerText,
                    });
                }
                // The totals row has ID "0", the label "Totals" under Arrive, and blank text
                // columns. Its numbers come from attributes of the Totals element, whose root
                // element must be named "response". For example, days="5" gross="1000"
                // booking_total="900" give Days "5", Gross "1000" and Net "900". If the Totals
                // element or one of its attributes is missing, this throws a
                // NullReferenceException after the booking rows have already been added.
                var lastitem = new BookingsSummaryItems()
                {
                    ID = "0",
                    Arrive = "Totals",
                    Depart = string.Empty,
                    Entrydate = string.Empty,
                    BookingRef = string.Empty,
                    Surname = string.Empty,
                    AgentName = string.Empty,
                    Commission = string.Empty,
                    Discount = string.Empty,
                    Rooms = string.Empty,
                    Days = xmlDoc.SelectSingleNode("response/Totals").Attributes["days"].Value,
                    Rate = string.Empty,
                    Gross = xmlDoc.SelectSingleNode("response/Totals").Attributes["gross"].Value,
                    Disc = xmlDoc.SelectSingleNode("response/Totals").Attributes["discount"].Value,
                    Comm = xmlDoc.SelectSingleNode("response/Totals").Attributes["commission"].Value,
                    Net = xmlDoc.SelectSingleNode("response/Totals").Attributes["booking_total"].Value,
                    Expenses = xmlDoc.SelectSingleNode("response/Totals").Attributes["expenses"].Value,
                    Tourism_levy = xmlDoc.SelectSingleNode("response/Totals").Attributes["levies"].Value,
                    Paid = xmlDoc.SelectSingleNode("response/Totals").Attributes["paid"].Value,
                    Balance = xmlDoc.SelectSingleNode("response/Totals").Attributes["balance"].Value,
                };
                // The totals row is added last, so it is always the final row.
                ItemsBookings.Add(lastitem);
            }
            else
            {
                // When there are no Booking elements, no totals row is added and the list stays
                // empty.
                ItemsBookings.Clear();
            }

        }

    }
}
