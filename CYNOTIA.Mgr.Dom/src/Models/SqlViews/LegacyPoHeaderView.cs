/*
 * Flat read model for one purchase order header, carrying identity, status, vendor, quantity
 * totals, dates, custom fields and client in one row with no behaviour.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Models.SqlViews;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    public class LegacyPoHeaderView
    {
        public int Id { get; set; }
        public string? PoNumber { get; set; }
        public string? BolNumber { get; set; }
        public PoHeaderStatus Status { get; set; }
        public string? VendorName { get; set; }
        public string? HostId { get; set; }
        /// <summary>
        /// All five totals are nullable, so a header with no figure for a total yields null rather
        /// than zero, and callers summing or comparing them must handle null first.
        /// </summary>
        public int? TotalExpected { get; set; }
        public int? TotalPutaway { get; set; }
        public int? TotalReceived { get; set; }
        public int? TotalApproved { get; set; }
        public int? TotalRejected { get; set; }
        public DateTime? CreateDateTime { get; set; }
        public DateTime? ExpectedDateTime { get; set; }
        public PoHeaderType PoType { get; set; }
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }
        public int? ClientId { get; set; }
        public string? ClientName { get; set; }
    }
}
