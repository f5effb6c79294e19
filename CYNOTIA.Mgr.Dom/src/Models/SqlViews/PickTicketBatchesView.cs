using System;
using System.Linq;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews
{
    /// <summary>
    /// View model for pick ticket batch grid display.
    /// Maps to the VPickTicketBatches view.
    /// </summary>
    public class PickTicketBatchesView
    {
        // Batch identification
        public Guid BatchId { get; set; }
        /// <summary>
        /// Name and BatchStatus are null!, so the view must always fill them.
        /// </summary>
        public string Name { get; set; } = null!;
        public int Sequence { get; set; }
        /// <summary>
        /// Int status, paired with the BatchStatus display string next to it.
        /// </summary>
        public int Status { get; set; }
        public string BatchStatus { get; set; } = null!;
        public DateTime CreatedDateTime { get; set; }

        // State
        public bool Active { get; set; }

        // Assignment
        public string? Device { get; set; }

        // Summary statistics
        public int TotalPickTickets { get; set; }
        public int TotalLines { get; set; }

        // Cart and allocations
        public string? Cart { get; set; }
        public string? AssignedCartType { get; set; }
        /// <summary>
        /// A comma-delimited string, like the other rollups below.
        /// </summary>
        public string? AllocationZones { get; set; }

        // User-defined fields
        public string? Notes { get; set; }

        // Aggregated lookups from associated pick tickets and lines
        public string? FacilityIds { get; set; }
        public string? FacilityNames { get; set; }
        public string? PickingProcessIds { get; set; }

        /// <summary>Pick tickets in the batch — <see cref="Dom.Entities.PickTicket.PickMethod"/>.</summary>
        public string? PickMethods { get; set; }
        public string? ItemNumbers { get; set; }
        public string? ItemDescriptions { get; set; }
        public string? ItemCategories { get; set; }

        /// <summary>Mirrors <see cref="Dom.Entities.PickTicketBatch.PackOneBatch"/>.</summary>
        public bool? PackOneBatch { get; set; }

        /// <summary>Count of pick ticket lines with a pick sum greater than zero.</summary>
        public int? LinesPicked { get; set; }

        /// <summary>Latest update time across lines with a pick sum greater than zero.</summary>
        public DateTime? LastPickedDateTime { get; set; }

        /// <summary>User who last picked in the batch.</summary>
        public string? LastPickedBy { get; set; }
    }
}
