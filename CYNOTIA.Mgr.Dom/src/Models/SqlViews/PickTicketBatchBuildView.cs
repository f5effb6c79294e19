/*
 * Flat read model for one candidate pick ticket when a batch is assembled: ticket and order
 * identity, sort key, zones, eligibility flags, dates, line, quantity, cube and weight totals,
 * item and location rollups, pick sequencing, shipping details, lookups, status and sales
 * attribution, with no behaviour of its own.
 */
using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// Candidate row for building a pick ticket batch (PTB). Mirrors PickTicketsView
    /// and adds lines/shipping rollups.
    /// </summary>
    public class PickTicketBatchBuildView
    {
        /// <summary>Row sort key.</summary>
        public long RowNumber { get; set; }

        // Pick Ticket identification
        public Guid PickTicketId { get; set; }
        public string? PickTicketNumber { get; set; }

        // Order (denormalized)
        public string? OrderNumber { get; set; }
        public Guid OrderId { get; set; }

        // Zones
        public string? AllocatedZones { get; set; }
        public int Sequence { get; set; }

        // Status / pick / pack classification
        /// <summary>Ticket pick status.</summary>
        public string? PickTicketStatus { get; set; }
        /// <summary>
        /// Plain booleans, so each row states eligibility as true or false with no unknown state;
        /// CellGroups and FullOrderZones are strings that can be null.
        /// </summary>
        public bool PackOneEligibility { get; set; }
        public bool CellPickEligibility { get; set; }
        public string? CellGroups { get; set; }
        public string? FullOrderZones { get; set; }

        // Dates
        public DateTime? ShipByDateTime { get; set; }
        public DateTime? CreateDateTime { get; set; }

        // Summary Statistics
        public int TotalLines { get; set; }
        public int TotalQuantity { get; set; }
        /// <summary>
        /// Cube and weight are decimals, so totals keep fractional values instead of being rounded
        /// to whole numbers.
        /// </summary>
        public decimal TotalCube { get; set; }
        public decimal TotalWeight { get; set; }

        // Notes
        public string? PickTicketNotes { get; set; }

        // Audit
        public DateTime CreatedDateTime { get; set; }
        public DateTime UpdatedDateTime { get; set; }
        public string? UpdatedBy { get; set; }

        // Notes from order
        public string? OrderNotes { get; set; }

        // Denormalized from pick ticket lines
        public string? BundleNumbers { get; set; }
        public string? ItemCategories { get; set; }
        public string? ItemNumbers { get; set; }
        public string? ItemDescriptions { get; set; }
        public string? PickLocations { get; set; }

        // Pick sequencing from item location
        public int? PickSequence { get; set; }
        public int? PickSequenceMagnitude { get; set; }

        // User-defined fields
        public string? CustomField1 { get; set; }
        public string? CustomField2 { get; set; }
        public string? CustomField3 { get; set; }
        public string? CustomField4 { get; set; }
        public DateTime? CustomField5 { get; set; }

        // Shipping
        public string? ToAddressee { get; set; }
        public string? ToPhone { get; set; }
        public ShipmentType? ShipmentType { get; set; }
        /// <summary>
        /// Nullable enum, so a missing validation status is null rather than the enum's default
        /// member.
        /// </summary>
        public ShippingAddressValidationStatus? AddressValidationStatus { get; set; }
        public string? ShipMethod { get; set; }
        public string? ShippingService { get; set; }
        public string? BOLNumber { get; set; }
        public string? ToAddress { get; set; }
        public string? ToCity { get; set; }
        public string? ToCountry { get; set; }
        public string? ToState { get; set; }
        public string? ToZip { get; set; }
        public string? ProNumber { get; set; }
        public string? ShippingCarrier { get; set; }

        // Lookups (denormalized)
        public int? ClientId { get; set; }
        public string? Client { get; set; }
        public int? AssignedCartTypeId { get; set; }
        public string? AssignedCartType { get; set; }
        public Guid? FacilityId { get; set; }
        public string? FacilityName { get; set; }
        public string? PickingProcessName { get; set; }

        /// <summary>Ticket <see cref="Dom.Entities.PickTicket.PickMethod"/> display string.</summary>
        public string? PickMethod { get; set; }
        public string? AllocationProcessName { get; set; }

        /// <summary>Ticket row status (integer; display name is <see cref="PickTicketStatus"/>).</summary>
        public int Status { get; set; }

        /// <summary>
        /// Non-nullable, so a row reports zero rather than null when no item count applies.
        /// </summary>
        public int ItemCount { get; set; }

        public string? Tags { get; set; }
        public string? ExternalSystem { get; set; }
        public string? SalesChannel { get; set; }
        public string? Brand { get; set; }
    }
}
