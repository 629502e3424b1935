/*
 * Two plain data holders, one for guest entries and one for agent entries, each with the same six
 * settable string properties and no logic.
 */
using System.Text.Json.Serialization;

namespace galbedex
{
    public class GuestAccount
    {
        public string EntryDate { get; set; }
        public string Description { get; set; }
        public string EntryLabel { get; set; }
        public string Payment { get; set; }
        public string EntryId { get; set; }
        public string EntryType { get; set; }

    }
    /// <summary>
    /// Matches GuestAccount field for field but is a separate type, so one cannot stand in for the
    /// other without copying values.
    /// </summary>
    public class AgentAccount
    {
        public string EntryDate { get; set; }
        public string Description { get; set; }
        public string EntryLabel { get; set; }
        public string Payment { get; set; }
        public string EntryId { get; set; }
        public string EntryType { get; set; }

    }
}
