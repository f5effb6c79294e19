using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Policy for choosing a fallback facility when a routed entry comes up short.
/// </summary>
public class FulfillmentShortReroutingProcess : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public FulfillmentShortReroutingProcess()
    {
        Name = string.Empty;
        FulfillmentRoutingProcesses = [];
    }

    public string Name { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// ReroutingMode, SearchScope and FallbackBehavior are independent settings read together by
    /// the rerouting logic.
    /// </summary>
    public FulfillmentShortReroutingMode ReroutingMode { get; set; }

    /// <summary>
    /// Defines which facilities may be considered as replacement fallbacks.
    /// </summary>
    public FulfillmentShortReroutingSearchScope SearchScope { get; set; }

    /// <summary>
    /// Defines what to do if no fallback facility can be found.
    /// </summary>
    public FulfillmentShortReroutingFallbackBehavior FallbackBehavior { get; set; }

    /// <summary>
    /// Maximum number of alternative facilities to try before accepting failure.
    /// </summary>
    public int MaxRerouteAttempts { get; set; }

    /// <summary>
    /// Whether to record notes/events when rerouting occurs (audit trail).
    /// </summary>
    public bool NotifyOnReroute { get; set; }

    /// <summary>
    /// Routing processes that use this policy; one policy may serve many processes.
    /// </summary>
    public List<FulfillmentRoutingProcess> FulfillmentRoutingProcesses { get; set; }
}
