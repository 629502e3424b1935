/*
 * Holds one audit record as settable properties. Every field is text except Status, which is a
 * 64-bit integer.
 */
namespace galbedex.Models
{
    public class AuditItems
    {
        public string AuditTime { get; set; }
        public string UserID { get; set; }
        public string AuditDate { get; set; }
        public string AuditDescription { get; set; }
        public string RecordID { get; set; }
        public string BookingRef { get; set; }
        public string Surname { get; set; }

        public long Status { get; set; }
    }
}
