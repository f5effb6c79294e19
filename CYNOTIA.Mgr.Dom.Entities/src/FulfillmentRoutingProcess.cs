using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Configuration that decides how orders are split across facilities and rerouted on shortages.
/// </summary>
public class FulfillmentRoutingProcess : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public FulfillmentRoutingProcess()
    {
        // The strategy navigation starts null, but FacilitySelectionStrategyId is required, so a
        // strategy must be set before saving.
        Name = string.Empty;
        FacilitySelectionStrategy = null;
        FacilityPriorities = [];
        AssociatedOrderProcesses = [];
    }

    public string Name { get; set; }
    public string? Description { get; set; }
    public FulfillmentRoutingMode RoutingMode { get; set; }
    /// <summary>
    /// Order splitting lets lines go to different facilities; line splitting lets one line's
    /// quantity be divided among them.
    /// </summary>
    public bool AllowOrderSplitting { get; set; }
    public bool AllowLineSplitting { get; set; }

    /// <summary>
    /// Minimum acceptable fill rate for a single facility before the router considers
    /// splitting the remainder to another facility. Range: 0.0 (no minimum) to 1.0 (100%).
    /// </summary>
    public decimal MinimumFacilityFillRate { get; set; }

    /// <summary>
    /// When true, the router prefers to fulfill the entire order from one facility
    /// even if that means shipping from a lower-priority location.
    /// </summary>
    public bool PreferCompleteFulfillment { get; set; }

    /// <summary>
    /// When true, a not-started repackaging, consolidation, or fulfillment entry can be
    /// rerouted when its active facility is confirmed to have a shortage.
    /// </summary>
    public bool AutoRerouteOnShort { get; set; }

    /// <summary>
    /// The facility responsible for the final consolidation step when a routed order final 
    /// shipping destination is different from some/all of the line items bulk fulfillment facilities
    /// or the bulk fulfillment facilities are split into multiple routes, etc.
    /// </summary>
    public Guid? ConsolidationFacilityId { get; set; }
    /// <summary>
    /// Null when no consolidation facility is configured.
    /// </summary>
    public Facility? ConsolidationFacility { get; set; }

    /// <summary>
    /// Policy used to find a fallback facility when an active short detail cannot be
    /// fulfilled by the preferred facility.
    /// </summary>
    public Guid? ShortReroutingProcessId { get; set; }
    /// <summary>
    /// Null when no short-rerouting policy applies to this process.
    /// </summary>
    public FulfillmentShortReroutingProcess? ShortReroutingProcess { get; set; }

    /// <summary>
    /// Behavior implementation used by runtime facility-selection services.
    /// </summary>
    public Guid FacilitySelectionStrategyId { get; set; }
    public FulfillmentRoutingFacilitySelectionStrategy FacilitySelectionStrategy { get; set; }

    /// <summary>
    /// Facility order and role configuration for this routing process.
    /// </summary>
    public List<FulfillmentRoutingFacilityPriority> FacilityPriorities { get; set; }

    /// <summary>
    /// Order processes that use this routing process.
    /// </summary>
    public List<OrderProcess> AssociatedOrderProcesses { get; set; }
}
