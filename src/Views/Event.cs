namespace galbedex.Views
{
    /// <summary>
    /// A booking or block drawn on the availability calendar; Resources is the room's UnitID.
    /// </summary>
    public class Event
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Subject { get; set; }
        public Color Color { get; set; }
        public string ID { get; set; }
        public int Status { get; set; }
        public long Resources { get; set; }
        public int Days { get; set; }
    }
}
