namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Catalogue row naming a facility-selection implementation that routing processes point to.
/// </summary>
public class FulfillmentRoutingFacilitySelectionStrategy : Cmn.Dom.Entities.UniqueKeyedBaseEntity
{
    public FulfillmentRoutingFacilitySelectionStrategy()
    {
        // Starts empty; a saved strategy needs a key that matches a registered implementation.
        TypeKey = string.Empty;
        DisplayName = string.Empty;
        FulfillmentRoutingProcesses = [];
    }

    /// <summary>
    /// Stable, plugin-owned key for the strategy implementation (for example "default" or "cost").
    /// </summary>
    public string TypeKey { get; set; }

    public string DisplayName { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// Routing processes that use this strategy.
    /// </summary>
    public List<FulfillmentRoutingProcess> FulfillmentRoutingProcesses { get; set; }
}
