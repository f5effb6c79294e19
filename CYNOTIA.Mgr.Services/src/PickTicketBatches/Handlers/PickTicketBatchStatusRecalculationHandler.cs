/*
 * Recalculates pick ticket batch statuses in response to three notifications: a pick ticket state
 * change, a pick ticket completion and a batch state change. Each handler reduces its event to a
 * collection of batch IDs and passes it to one shared routine, which calls the batch service once
 * for the whole set.
 */
using Mediator;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketBatches.Core;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Handlers;

public sealed class PickTicketBatchStatusRecalculationHandler(
   IPickTicketBatchService pickTicketBatchService,
   ILogger<PickTicketBatchStatusRecalculationHandler> logger) :
   INotificationHandler<PickTicketStateChangedEvent>,
   INotificationHandler<PickTicketCompletedEvent>,
   INotificationHandler<PickTicketBatchStateChangedEvent>
{
   public async ValueTask Handle(PickTicketStateChangedEvent evt, CancellationToken cancellationToken)
   {
      // Unbatched tickets are dropped and duplicates removed, so two changed tickets in the same
      // batch yield one ID.
      var batchIds = evt.Changes.Where(c => c.BatchId.HasValue).Select(c => c.BatchId!.Value).Distinct().ToArray();
      await RecalculateAsync(batchIds, cancellationToken).ConfigureAwait(false);
   }

   public async ValueTask Handle(PickTicketCompletedEvent evt, CancellationToken cancellationToken)
   {
      if (evt.BatchId.HasValue)
      {
         await RecalculateAsync([evt.BatchId.Value], cancellationToken).ConfigureAwait(false);
      }
   }

   public async ValueTask Handle(PickTicketBatchStateChangedEvent evt, CancellationToken cancellationToken)
   {
      await RecalculateAsync(evt.BatchIds, cancellationToken).ConfigureAwait(false);
   }

   private async ValueTask RecalculateAsync(IReadOnlyCollection<Guid> batchIds, CancellationToken cancellationToken)
   {
      // Skips the service call when no batch is affected.
      if (batchIds.Count == 0)
      {
         return;
      }

      var result = await pickTicketBatchService.RecalculateBatchStatusesAsync(batchIds, cancellationToken).ConfigureAwait(false);
      // Failures are logged with only the first error and are not thrown, so the handler still
      // completes.
      if (result.IsError)
      {
         logger.LogError(
            "Failed to recalculate pick ticket batch statuses for {BatchIds}: {ErrorCode} {ErrorDescription}.",
            string.Join(", ", batchIds),
            result.FirstError.Code,
            result.FirstError.Description);
      }
   }
}
