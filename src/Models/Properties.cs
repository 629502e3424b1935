/*
 * Holds a guest house's ID, name and activity counts, all as text, so the counts need parsing
 * before any sums.
 */
namespace galbedex.Models
{
    public class Properties
    {
        public string GuestHouse { get; set; }
        public string ID { get; set; }
        public string Counts { get; set; }
        public string Arrivals { get; set; }
        public string Departures { get; set; }
        public string Stayovers { get; set; }
        public string Provisional { get; set; }
    }
}
