using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// One facility step in a routing plan, with its role, status and the work created for it.
/// </summary>
public class FulfillmentRoutingPlanEntry : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public FulfillmentRoutingPlanEntry()
    {
        Plan = null;
        Facility = null;
        GeneratedTransferOrders = [];
        ReroutedToEntries = [];
    }

    /// <summary>
    /// Together with Status, tells whether this entry is still in play or has been replaced by a
    /// reroute.
    /// </summary>
    public FulfillmentRoutingPlanEntryRole Role { get; set; }
    public FulfillmentRoutingPlanEntryStatus Status { get; set; }
    /// <summary>
    /// Order of this entry within its plan; lower values come first.
    /// </summary>
    public int Sequence { get; set; }
    /// <summary>
    /// UTC times; null until the entry starts or completes.
    /// </summary>
    public DateTime? StartedUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
    public string? Notes { get; set; }

    public Guid PlanId { get; set; }
    public FulfillmentRoutingPlan Plan { get; set; }

    /// <summary>
    /// The facility doing this step, required for every entry.
    /// </summary>
    public Guid FacilityId { get; set; }
    public Facility Facility { get; set; }

    /// <summary>
    /// The repackaging, fulfillment, or consolidation work created or assigned for this facility.
    /// </summary>
    public Guid? PickTicketId { get; set; }
    public PickTicket? PickTicket { get; set; }

    /// <summary>
    /// The failed entry that was superseded by this entry, if this is a reroute.
    /// </summary>
    public Guid? ReroutedFromEntryId { get; set; }
    /// <summary>
    /// Entries form a chain: each replacement points back to the entry it replaced, and the failed
    /// entry lists its replacements.
    /// </summary>
    public FulfillmentRoutingPlanEntry? ReroutedFromEntry { get; set; }

    /// <summary>
    /// Replacement entries that were created because this entry failed.
    /// </summary>
    public List<FulfillmentRoutingPlanEntry> ReroutedToEntries { get; set; }

    /// <summary>
    /// Transfer orders generated to ship to this entry's facility (hub or fulfillment center).
    /// </summary>
    public List<TransferOrder> GeneratedTransferOrders { get; set; }
}
