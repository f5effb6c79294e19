using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// SQL model for purchase order header display.
    /// Maps to the VPoHeaders SQL view for optimized queries.
    /// </summary>
    public class PoHeadersViewNew
    {
        // PO identification
        public int Id { get; set; }
        public string? PoNumber { get; set; }
        public string? BolNumber { get; set; }
        public PoHeaderType PoType { get; set; }
        public PoHeaderStatus Status { get; set; }

        // External system integration
        public string? HostId { get; set; }

        // Client and facility info
        public int? ClientId { get; set; }
        public string? ClientName { get; set; }
        public Guid? FacilityId { get; set; }
        public string? FacilityName { get; set; }

        // Vendor info
        public string? VendorName { get; set; }

        // Lines summary
        public int TotalLineCount { get; set; }
        public int UniqueItemCount { get; set; }

        // Quantities (from line aggregations)
        public int TotalExpected { get; set; }
        public int TotalReceived { get; set; }
        public int TotalApproved { get; set; }
        public int TotalRejected { get; set; }
        public int TotalPutaway { get; set; }
        /// <summary>
        /// Derived from the line rollups; the formula is set in the view, not here.
        /// </summary>
        public int TotalOutstanding { get; set; }
        public int TotalAwaitingPutaway { get; set; }

        // Dates
        public DateTime? CreateDateTime { get; set; }
        public DateTime? ExpectedDateTime { get; set; }

        // Custom fields
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        /// <summary>
        /// The fifth custom field is a date.
        /// </summary>
        public DateTime? CustomField5 { get; set; }
    }
}
