/*
 * Holds header-level fields for a completed Po: its number, BolNumber, vendor, PoHeaderType,
 * nullable create and close times, and custom fields.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy
{
    public class PoComplete
    {
        public string PoNumber { get; set; }
        public string BolNumber { get; set; }
        public string Vendor { get; set; }
        public string HostId { get; set; }
        /// <summary>
        /// Both times are nullable, so either one may be absent.
        /// </summary>
        public DateTime? CreateDateTime { get; set; }
        public DateTime? ClosedDateTime { get; set; }
        public PoHeaderType PoType { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public string? ClientCode { get; set; }
    }
}
