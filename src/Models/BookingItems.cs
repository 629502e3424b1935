/*
 * Holds one booking as settable properties: guest details, dates, room, agent, references and
 * notes. Dates and the rate are kept as text, so any date or money arithmetic needs parsing first.
 */
namespace galbedex.Models
{
    public class BookingItems
    {
        public string BookingStatus { get; set; }
        public string Surname { get; set; }
        public string Forename { get; set; }
        public string Arrive { get; set; }
        public string Depart { get; set; }
        public string Email { get; set; }
        public string Telephone { get; set; }
        public string Mobile { get; set; } 
        /// <summary>
        /// The guest counts are doubles, unlike the string counts in Rooms, so a fractional value
        /// can be stored. A view that shows whole people has to format it.
        /// </summary>
        public double Adults { get; set; }
        public double Children { get; set; }
        public double Infants { get; set; }
        public string Rate { get; set; }
        public string CalendarDate { get; set; }
        
        public string Agent { get; set; }
        public string Country { get; set; }
        public string RoomName { get; set; }
        public string RoomType { get; set; }
        public string GuestHouse { get; set; }
        public string BookingRef { get; set; }
        public string TheirRef { get; set; }
        public string Id { get; set; }
        public string PublicNotes { get; set; }
        public string OfficeNotes { get; set; }
        public string Tasks { get; set; }
        public string Discount { get; set; }
    }
}
