using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

/// <summary>
/// View model for pick ticket grid display.
/// Maps to the VPickTickets view.
/// </summary>
public class PickTicketsView
{
    // Pick Ticket identification
    public Guid Id { get; set; }

    // Order (denormalized)
    public Guid OrderId { get; set; }
    public string? OrderNumber { get; set; }
    /// <summary>
    /// A display string, not an int code as in OrderLinesView.
    /// </summary>
    public string? OrderType { get; set; }          // Display name (e.g., "Classic")

    // Pick Ticket metadata
    public string? PickTicketNumber { get; set; }
    /// <summary>
    /// Set by users; order by it only where that is wanted.
    /// </summary>
    public int Sequence { get; set; }              // User defined.
    public string? Barcode { get; set; }

    // Status — mirrors PickTicket.Status / PickActive.
    public int Status { get; set; }         // legacy integer
    public string PickTicketStatus { get; set; } = null!; // enum name
    public bool PickActive { get; set; }
    /// <summary>
    /// A plain bool, so no value reads false.
    /// </summary>
    public bool ShortageResidue { get; set; }

    // Lookups
    public int? ClientId { get; set; }
    public string? Client { get; set; }
    public Guid? FacilityId { get; set; }
    public string? FacilityName { get; set; }
    public string? PickingProcessName { get; set; }

    /// <summary>Mirrors <see cref="Dom.Entities.PickTicket.PickMethod"/> — display string.</summary>
    public string? PickMethod { get; set; }
    public string? AllocationProcessName { get; set; }

    // Pick Ticket Batch and Cart Type
    public Guid? BatchId { get; set; }
    public string? BatchName { get; set; }
    public string? CartType { get; set; }
    public string? CompartmentName { get; set; }

    // Summary Statistics
    public int Lines { get; set; }           // Count of Order Lines
    public int Quantity { get; set; }        // Sum of quantity

    // Rollups
    public string? ItemNumbers { get; set; }      // Comma-delimited unique item numbers
    public string? ItemDescriptions { get; set; }  // Comma-delimited unique item descriptions
    public string? ItemCategories { get; set; }    // Comma-delimited unique categories
    /// <summary>
    /// A split on commas goes wrong if a name holds a comma.
    /// </summary>
    public string? AllocatedZones { get; set; }   // Comma-delimited unique allocation zone names
    public string? DeviceNames { get; set; }      // Comma-delimited picking users
    public string? CartNames { get; set; }          // Comma-delimited cart labels
    public string? Tags { get; set; }

    // Notes
    public string? Notes { get; set; }

    // Audit
    public DateTime CreatedDateTime { get; set; }
    /// <summary>
    /// Null until in progress, and null until completed.
    /// </summary>
    public DateTime? InProgressUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
    public DateTime UpdatedDateTime { get; set; }
    public string? UpdatedBy { get; set; }

    // Shipping
    public DateTime? ShipByUtc { get; set; }

    // Custom fields
    public string CustomField1 { get; set; } = null!;
    public string CustomField2 { get; set; } = null!;
    public string CustomField3 { get; set; } = null!;
    public string CustomField4 { get; set; } = null!;
    /// <summary>
    /// The fifth custom field is a date.
    /// </summary>
    public DateTime? CustomField5 { get; set; }
}
