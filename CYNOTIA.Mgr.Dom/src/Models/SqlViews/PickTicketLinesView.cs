/*
 * Flat read model for one pick ticket line row: its number, order, item, pick location and
 * sequence, pick status and active flag, quantity against picked sum, consolidation, picker and
 * times, batch, cart, compartment, lot, serial and notes, all as plain properties.
 */
using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// View model for pick ticket line grid display.
    /// Maps to the VPickTicketLines view.
    /// </summary>
    public class PickTicketLinesView
    {
        // Line identification
        public Guid PickTicketLineId { get; set; }
        public int LineNumber { get; set; }

        public string? PickTicketNumber { get; set; }
        public Guid OrderId { get; set; }
        public string? ItemNumber { get; set; }
        public string? ItemDescription { get; set; }

        // Pick location
        public int? PickLocationId { get; set; }
        public string? PickLocationName { get; set; }
        public string? PickLocationDisplayName { get; set; }
        public int? PickSequence { get; set; }
        public string? ZoneName { get; set; }

        // Status — mirrors PickTicketLine.PickStatus / PickActive.
        public PickStatus PickStatus { get; set; }
        public bool PickActive { get; set; }

        // Quantity and picking
        public int Quantity { get; set; }
        /// <summary>
        /// Both are non-nullable, so they can be compared directly, for example a Quantity of 5
        /// against a PickSum of 3, without null handling.
        /// </summary>
        public int PickSum { get; set; }
        public bool HasOverflow { get; set; }

        // Grouping
        public Guid? PickTicketConsolidationId { get; set; }
        public string? PickTicketConsolidationNumber { get; set; }
        public string? PickTicketConsolidationType { get; set; }

        // Audit / Progress Tracking
        public string? PickedBy { get; set; }
        /// <summary>
        /// Start, completion and last allocation times are nullable, so any of them can be missing
        /// on a row.
        /// </summary>
        public DateTime? PickingStartedUtc { get; set; }
        public DateTime? PickingCompletedUtc { get; set; }
        public DateTime? LastAllocationUtc { get; set; }

        // Batch
        public Guid? BatchId { get; set; }
        public string? BatchName { get; set; }

        // Cart
        public int? CartId { get; set; }
        public string? CartLabel { get; set; }
        public string? CartType { get; set; }

        // Compartment name
        public string? CompartmentName { get; set; }

        // Lot
        public int? LotId { get; set; }
        public string? LotNumber { get; set; }

        // Serial
        public int? SerialId { get; set; }
        public string? SerialNumber { get; set; }

        // Special Handling
        public string? Notes { get; set; }
    }
}
