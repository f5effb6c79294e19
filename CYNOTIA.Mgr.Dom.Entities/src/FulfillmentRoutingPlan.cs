/*
 * Holds the routing plan for one fulfillable order: its status, mode and notes, timestamps for
 * planning completion, activation and completion, and its entries. A new plan starts with a null
 * Order and an empty entry list.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class FulfillmentRoutingPlan : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public FulfillmentRoutingPlan()
    {
        Order = null;
        Entries = [];
    }

    public FulfillmentRoutingPlanStatus Status { get; set; }
    public FulfillmentRoutingMode RoutingMode { get; set; }
    public DateTime? PlanningCompletedUtc { get; set; }
    public DateTime? ActivatedUtc { get; set; }
    public DateTime? CompletedUtc { get; set; }
    public string? Notes { get; set; }

    public Guid OrderId { get; set; }
    public FulfillableOrder Order { get; set; }

    /// <summary>
    /// Retains the routing-process snapshot linkage used to build this plan.
    /// </summary>
    public Guid? FulfillmentRoutingProcessId { get; set; }
    /// <summary>
    /// This link is nullable, so a plan stays valid without a linked process.
    /// </summary>
    public FulfillmentRoutingProcess? FulfillmentRoutingProcess { get; set; }

    public List<FulfillmentRoutingPlanEntry> Entries { get; set; }
}
