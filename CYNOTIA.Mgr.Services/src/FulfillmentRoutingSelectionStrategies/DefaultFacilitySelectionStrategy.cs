/*
 * Ranks facilities for a routing process from its configured priorities alone, doing no I/O.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies.Models;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies;

/// <summary>
/// The "default" strategy: the routing process's facility priorities, lowest priority value
/// first, keeping active, fulfillment-capable facilities only.
/// </summary>
public class DefaultFacilitySelectionStrategy : IFacilitySelectionStrategy
{
    /// <summary>
    /// The key under which this strategy is chosen by its TypeKey.
    /// </summary>
    public const string Key = "default";

    public string TypeKey => Key;

    public string DisplayName => "Facility priority";

    public string Description => "Facilities in the priority order configured on the routing process.";

    public Task<ErrorOr<IReadOnlyList<FacilitySelection>>> SelectAsync(
        FacilitySelectionContext context,
        CancellationToken cancellationToken = default)
    {
        // For priorities 3 (active), 1 (inactive) and 2 (active), the result is the facilities at
        // 2 and then 3. A priority with no loaded Facility is dropped. OrderBy is stable, so equal
        // priorities keep their configured order.
        IReadOnlyList<FacilitySelection> selections = context.RoutingProcess.FacilityPriorities
            .Where(p => p.Facility is not null && p.Facility.IsActive && p.Facility.FulfillmentCapable)
            .OrderBy(p => p.Priority)
            .Select(p => new FacilitySelection(p.FacilityId, p.Facility.Name, p.Role))
            .ToList();

        // No asynchronous work is done, so the list is wrapped in a completed task. An empty list
        // is still a success, not an error.
        return Task.FromResult<ErrorOr<IReadOnlyList<FacilitySelection>>>(
            ErrorOrFactory.From(selections));
    }
}
