/*
 * Holds one row of the bookings summary report. SummaryReportViewModel fills one row for each
 * Booking element. It then adds a final totals row with ID "0" and Arrive "Totals", where only the
 * numeric total columns carry values.
 */
namespace galbedex.Models
{
    public class BookingsSummaryItems
    {
        public string ID { get; set; }
        public string Arrive { get; set; }
        public string Depart { get; set; }
        public string Entrydate { get; set; }
        public string BookingRef { get; set; }
        public string Surname { get; set; }
        public string AgentName { get; set; }
        public string Commission { get; set; }
        public string Discount { get; set; }
        public string Rooms { get; set; }
        public string Days { get; set; }
        public string Rate { get; set; }
        public string Gross { get; set; }
        /// <summary>
        /// In the totals row, Disc and Comm get the "discount" and "commission" totals, while
        /// Discount and Commission stay empty.
        /// </summary>
        public string Disc { get; set; }
        public string Comm { get; set; }
        public string Net { get; set; }
        public string Expenses { get; set; }
        
        /// <summary>
        /// For bookings this comes from the lowercase "tourism_levy" element. In the totals row it
        /// comes from the "levies" attribute.
        /// </summary>
        public string Tourism_levy { get; set; }
        public string Paid { get; set; }
        public string Balance { get; set; }
    }
}
