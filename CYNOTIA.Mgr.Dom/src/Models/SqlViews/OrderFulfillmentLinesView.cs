using System;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

/// <summary>
/// View model for order fulfillment line grid display.
/// Maps to the VOrderFulfillmentLines view.
/// </summary>
public class OrderFulfillmentLinesView
{
    // Order (denormalized for display)
    public string OrderNumber { get; set; } = null!;

    // Fulfillment identification
    public Guid OrderFulfillmentLineId { get; set; }
    /// <summary>
    /// Set to null! so the compiler accepts it unset; the view must always fill it, or a null
    /// reaches code that takes it as present.
    /// </summary>
    public string OrderFulfillmentNumber { get; set; } = null!;
    public Guid OrderFulfillmentId { get; set; }
    /// <summary>
    /// Guid keys, unlike the int keys of the legacy rows.
    /// </summary>
    public Guid OrderId { get; set; }
    public int LineNumber { get; set; }
    public int Quantity { get; set; }

    public string? Notes { get; set; }

    public PackStatus PackStatus { get; set; }
    /// <summary>
    /// A display string, not an enum, unlike PackStatus beside it.
    /// </summary>
    public string FulfillmentLineStatus { get; set; } = null!;

    public string? OrderFulfillmentCustomField1 { get; set; }
    public string? OrderFulfillmentCustomField2 { get; set; }
    public string? OrderFulfillmentCustomField3 { get; set; }
    public string? OrderFulfillmentCustomField4 { get; set; }
    /// <summary>
    /// The fifth custom field is a date.
    /// </summary>
    public DateTime? OrderFulfillmentCustomField5 { get; set; }

    // Item dimensions (denormalized at view creation)
    public string? ItemNumber { get; set; }
    public string? ItemDescription { get; set; }

    // Home location (read at view creation)
    public int? HomeLocationId { get; set; }
    public string? HomeLocationName { get; set; }
    public string? DeviceName { get; set; }

    // Audit
    public DateTime UpdatedDateTime { get; set; }
    public string? UpdatedBy { get; set; }
    public DateTime CreatedDateTime { get; set; }

    // Pack status dates
    public DateTime? PackingStartedUtc { get; set; }
    public DateTime? PackingCompletedUtc { get; set; }
    public bool PackActive { get; set; }
    public string? PackedBy { get; set; }
    /// <summary>
    /// Plain bool, so no overflow and no data both read false.
    /// </summary>
    public bool HasOverflow { get; set; }

    // Pick-ticket-line drill-in.
    public Guid? PickTicketLineId { get; set; }
    public int? PickTicketLineNumber { get; set; }

    // Lot / serial / cart / bundle drill-out (batch section).
    public int? SerialId { get; set; }
    public string? SerialNumber { get; set; }
    public int? LotId { get; set; }
    public string? LotNumber { get; set; }
    public int? CurrentCartId { get; set; }
    public string? CurrentCart { get; set; }
    public int? BundleId { get; set; }
    public string? BundleDescription { get; set; }
    public string? BundleNumber { get; set; }
    /// <summary>
    /// Nullable, so a line with no pack quantity reads null rather than zero.
    /// </summary>
    public int? PackQuantity { get; set; }
}
