/*
 * Reacts to each ProductionRunStateChangedEvent by collecting the distinct production run ids
 * named in its changes and passing them to the production run service in a single
 * RecalculateStatusesAsync call.
 */
using Mediator;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;
using CYNOTIA.Mgr.Services.ProductionRuns.Core;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Handlers
{
    /// <summary>
    /// Recalculates the <c>Status</c> of every production run
    /// an event's changes touched.
    /// </summary>
    public sealed class ProductionRunStatusRecalculationHandler(IProductionRunService productionRunService)
        : INotificationHandler<ProductionRunStateChangedEvent>
    {
        private readonly IProductionRunService _productionRunService = productionRunService;

        public async ValueTask Handle(ProductionRunStateChangedEvent evt, CancellationToken cancellationToken)
        {
            // Changes without a run id are dropped and repeated ids collapse, so each run is
            // recalculated once per event.
            var affectedRunIds = evt.Changes
                .Where(c => c.ProductionRunId.HasValue)
                .Select(c => c.ProductionRunId!.Value)
                .Distinct()
                .ToArray();

            // An event that names no run makes no service call.
            if (affectedRunIds.Length == 0)
            {
                return;
            }

            await _productionRunService.RecalculateStatusesAsync(affectedRunIds, cancellationToken).ConfigureAwait(false);
        }
    }
}
