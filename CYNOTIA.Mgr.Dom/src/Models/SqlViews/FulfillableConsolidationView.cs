using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

/// <summary>
/// SQL view mapping for fulfillable consolidation lines with computed pack status and associated pick ticket line context.
/// </summary>
public class FulfillableConsolidationView
{
    /// <summary>
    /// Fulfillable consolidation line identifier.
    /// </summary>
    public Guid FulfillableConsolidationLineId { get; set; }

    /// <summary>
    /// Fulfillable consolidation line number.
    /// </summary>
    public int LineNumber { get; set; }

    /// <summary>
    /// Pick ticket consolidation identifier.
    /// </summary>
    public Guid PickTicketConsolidationId { get; set; }

    /// <summary>
    /// Pick ticket consolidation number.
    /// </summary>
    public string PickTicketConsolidationNumber { get; set; } = string.Empty;

    /// <summary>
    /// Order identifier for the source pick ticket (unique per consolidation view).
    /// </summary>
    public Guid OrderId { get; set; }

    /// <summary>
    /// Order number for the source pick ticket (unique per consolidation view).
    /// </summary>
    public string OrderNumber { get; set; } = string.Empty;

    /// <summary>
    /// Item number from consolidation line.
    /// </summary>
    public string? ItemNumber { get; set; }

    /// <summary>
    /// Item description from consolidation line.
    /// </summary>
    public string? ItemDescription { get; set; }

    /// <summary>
    /// Home location identifier for the consolidation line (the location the operator goes to to pick).
    /// </summary>
    public int? HomeLocationId { get; set; }

    /// <summary>
    /// Home location name (denormalized for display).
    /// </summary>
    public string? HomeLocationName { get; set; }

    /// <summary>
    /// Active operator pack session flag.
    /// </summary>
    public bool PackActive { get; set; }

    /// <summary>
    /// Operator name currently packing the line. Set on every pack operation regardless of status.
    /// </summary>
    public string? PackedBy { get; set; }

    /// <summary>
    /// UTC start time of the current packing operation (by <see cref="PackedBy"/>). Null when idle or complete.
    /// </summary>
    public DateTime? PackingStartedUtc { get; set; }

    /// <summary>
    /// UTC time the most recent packing operation concluded. Preserved after scan-out to allow timing review.
    /// </summary>
    public DateTime? PackingCompletedUtc { get; set; }

    /// <summary>
    /// Indicates if any pick ticket line with overflow exists for the consolidation line.
    /// </summary>
    public bool HasOverflow { get; set; }

    /// <summary>
    /// Computed pack status for the consolidation line.
    /// </summary>
    public PackStatus PackStatus { get; set; }

    /// <summary>
    /// Pack status name for display.
    /// </summary>
    public string PackStatusName { get; set; }

    /// <summary>
    /// Device name from the pick ticket.
    /// </summary>
    public string? DeviceName { get; set; }

    /// <summary>
    /// Cart assignment identifier from the consolidation line.
    /// </summary>
    public int? CurrentCartId { get; set; }

    /// <summary>
    /// Cart name from the consolidation line (denormalized for display).
    /// </summary>
    public string? CurrentCart { get; set; }

    /// <summary>
    /// Committed quantity from the consolidation line.
    /// </summary>
    public int CommittedQuantity { get; set; }

    /// <summary>
    /// Packed quantity from the consolidation line (set by the mobile app at shipping-label scan time).
    /// </summary>
    public int PackedQuantity { get; set; }

    /// <summary>
    /// Pick ticket line identifier with action merged into the consolidation line.
    /// Null when the consolidation line has never been picked (AsPickTicket flag = false).
    /// </summary>
    public Guid? PickTicketLineId { get; set; }

    /// <summary>
    /// Pick ticket line number with action merged into the consolidation line.
    /// Null when the consolidation line has never been picked.
    /// </summary>
    public int? PickTicketLineNumber { get; set; }

    /// <summary>
    /// Count of fulfillment orders linked via FK.
    /// </summary>
    public int? OrderFulfillmentCount { get; set; }

    /// <summary>
    /// Semicolon-delimited list of fulfillment order numbers.
    /// </summary>
    public string? OrderFulfillmentNumbers { get; set; }

    /// <summary>
    /// Lot identifier from the pick ticket line with action merged into the consolidation line.
    /// Populated only when the consolidation line has an active pick AND the bound pick ticket
    /// line has a lot pick record. Null in all other cases.
    /// </summary>
    public int? LotId { get; set; }

    /// <summary>
    /// Lot number display value from the pick action. Null when no lot pick record exists.
    /// </summary>
    public string? LotNumber { get; set; }

    /// <summary>
    /// Serial identifier from the pick ticket line with action merged into the consolidation line.
    /// Populated only when the consolidation line has an active pick AND the bound pick ticket
    /// line has a serial pick record. Null in all other cases.
    /// </summary>
    public int? SerialId { get; set; }

    /// <summary>
    /// Serial number display value from the pick action. Null when no serial pick record exists.
    /// </summary>
    public string? SerialNumber { get; set; }

    /// <summary>
    /// Free-form notes captured during the pack operation.
    /// </summary>
    public string? Notes { get; set; }

    /// <summary>
    /// Line creation datetime.
    /// </summary>
    public DateTime CreatedDateTime { get; set; }

    /// <summary>
    /// Line update datetime.
    /// </summary>
    public DateTime UpdatedDateTime { get; set; }

    /// <summary>
    /// Operator or system that last modified the consolidation line record.
    /// Null when created by automation with no operator associated.
    /// </summary>
    public string? UpdatedBy { get; set; }
}
