/*
 * Holds one room line of a booking: room name, arrival and departure dates, rate, type and guest
 * counts. Every value is text, including the counts.
 */
namespace galbedex.Models
{
    public class Rooms
    {
        public string Room { get; set; }
        public string RoomArrive { get; set; }
        public string RoomDepart { get; set; }
        public string Rate { get; set; }
        public string ID { get; set; }
        public string RoomType { get; set; }
        public string Adults { get; set; }
        public string Children { get; set; }
        public string Infants { get; set; }
    }

    }
