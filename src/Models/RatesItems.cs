/*
 * Holds one rate record. RatesViewModel fills it from a "Rates" element and applies defaults for
 * the missing stay-rule fields.
 */
namespace galbedex.Models
{
    public class RatesItems
    {
        public string ID { get; set; }
        /// <summary>
        /// RatesViewModel stores display text here, not a bare number: the room rate followed by
        /// child, infant and adjustment lines. The plain child and infant rates have their own
        /// properties.
        /// </summary>
        public string Room_rate { get; set; }
        public string From_date { get; set; }
        public string Minimumstay_arrival { get; set; }
        public string Minimumstay { get; set; }
        public string Maximumstay_arrival { get; set; }
        public string Maximumstay { get; set; }
        public string Exactstay_arrival { get; set; }
        public string Exactstay { get; set; }
        public string Closed_on_arrival { get; set; }
        public string Closed_on_departure { get; set; }
        public string Closed_room { get; set; }
        public string Percentage { get; set; }
        public string Room_level { get; set; }
        public string InfantRate { get; set; }
        public string ChildRate { get; set; }
        public string To_date { get; set; }
        /// <summary>
        /// This is 0 when the source element is missing, because Convert.ToInt32 turns a null
        /// string into 0.
        /// </summary>
        public int MaxOccupancy { get; set; }
        public string RateString { get; set; }
        public string AdultRate { get; set; }
        public string AdultRateLabel { get; set; }
        public string RateTitle { get; set; }
    }
}
