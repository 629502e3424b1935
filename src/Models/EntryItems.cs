/*
 * Holds one booking entry. EntryDate is a real DateTime, while the amount and quantity stay text.
 */
using System;

namespace galbedex.Models
{
    public class EntryItems
    {
        public string BookingID { get; set; }
        public string EntryID { get; set; }
        public DateTime EntryDate { get; set; }
        public string EntryDesc { get; set; }
        public string EntryAmt { get; set; }
        /// <summary>
        /// These flags are nullable, so null means the flag was not given, which is different from
        /// false.
        /// </summary>
        public bool? EntryVAT { get; set; }
        public bool? EntryAgent { get; set; }
        public bool? EntryPetty { get; set; }
        public string EntryQty { get; set; }
        public string EntryRoom { get; set; }
        public string EntryType { get; set; }
    }
}
