/*
 * Declares mapping a strategy type key to its IFacilitySelectionStrategy as an ErrorOr result, and
 * an async sync of the strategies.
 */
using ErrorOr;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingSelectionStrategies;

public interface IFacilitySelectionStrategyResolver
{
    ErrorOr<IFacilitySelectionStrategy> Resolve(string typeKey);

    Task<ErrorOr<Success>> SyncFacilitySelectionStrategiesAsync();
}
