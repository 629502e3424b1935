namespace galbedex.Views
{
    /// <summary>
    /// A room shown as a row of the availability calendar.
    /// </summary>
    public class RoomResources
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Color Color { get; set; }
        public long UnitID { get; set; }
        public bool IsAvailable { get; set; }
    }
}
