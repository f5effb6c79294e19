using ErrorOr;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies.Models;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies;

/// <summary>
/// TypeKey is the lookup key that the resolver matches against.
/// </summary>
public interface IFacilitySelectionStrategy
{
    string TypeKey { get; }

    string DisplayName { get; }

    string Description { get; }

    /// <summary>
    /// Produces an ordered list of facilities to evaluate.
    ///
    /// Returned IReadOnlyList MUST already be ordered by rank (the list order). Rank is then
    /// assigned by the routing service as 1..N positionally — strategies do not set Rank.
    /// Empty list means no candidate facilities.
    /// Failure (metadata predicate errors, no qualifying facilities) returns Error.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<FacilitySelection>>> SelectAsync(
        FacilitySelectionContext context,
        CancellationToken cancellationToken = default);
}
