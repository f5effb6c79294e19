/*
 * Marks pick tickets as ready for auto-release, working through the requested ids in chunks of
 * _updateBatchSize. Each chunk's eligible tickets are loaded as tracked entities, stamped with the
 * current UTC time and saved in one SaveChangesAsync call. A state change is recorded for every
 * stamped ticket, and all of them are published together in one bulk event after the last chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst.Caching;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.Common;

using static CYNOTIA.Mgr.Services.Common.PickTicketLinkMetadata;

using PickTicketStateEventStatus = CYNOTIA.Mgr.Services.Abst.Events.PickTickets.PickTicketStateChangedEvent.Status;

namespace CYNOTIA.Mgr.Services.PickTickets.Core {
  public partial class PickTicketService : PickTicketServiceBase, IPickTicketService {
    /// <summary>
    /// Returns only the ids that were actually stamped. Unknown or ineligible ids are skipped
    /// silently rather than reported as errors.
    /// </summary>
    public async Task<ErrorOr.ErrorOr<IReadOnlyList<Guid>>> BulkMarkAsReadyForAutoReleaseAsync(
      IReadOnlyList<Guid> pickTicketIds,
      string updatedBy) {
      var affectedIds = new List<Guid>();
      var stateChanges = new List<PickTicketStateChange>();

      // Chunking bounds the size of the id list that Contains turns into a SQL IN clause. For
      // example, 2,500 ids with a batch size of 1,000 run as three queries of 1,000, 1,000 and 500
      // ids.
      foreach (var stateChangeBatch in pickTicketIds.Chunk(_updateBatchSize)) {
        // A ticket qualifies only if all of these hold: picking is complete, it is not yet
        // stamped, it is not deleted, it is not partially allocated, it is Pending, and its order
        // is Automated, not deleted, and neither Completed nor PartiallyPicked. A ticket on a
        // batch also needs an Active or Released, non-Walk batch. Because stamped tickets fail
        // this filter, a duplicate id yields at most one mark.
        var pickTickets = await _db.PickTickets
                                   .Where(pt =>
                                     stateChangeBatch.Contains(pt.Id) &&
                                     pt.IsPickingCompleted &&
                                     pt.ReadyForAutoReleaseAtUtc == null &&
                                     !pt.IsDeleted &&
                                     pt.AllocationPartialFlag == false &&
                                     pt.Status == CYNOTIA.Mgr.Dom.Entities.PickTicket.PickTicketStatus.Pending &&
                                     (
                                       !pt.BatchId.HasValue ||
                                       (
                                       (pt.Batch!.AllocationState == Batch.AllocationStateV.Active ||
                                       pt.Batch!.AllocationState == Batch.AllocationStateV.Released) &&
                                       pt.Batch!.WaveType != Batch.WaveTypeV.Walk)) &&
                                     pt.Order.OrderProcessingMode == OrderProcessingModeV.Automated &&
                                     pt.ReadyForAutoReleaseAtUtc == null &&
                                     pt.Order.Status != CYNOTIA.Mgr.Dom.Entities.Order.OrderStatus.Completed &&
                                     pt.Order.Status != CYNOTIA.Mgr.Dom.Entities.Order.OrderStatus.PartiallyPicked &&
                                     !pt.Order.IsDeleted)
                                   .ToListAsync()
                                   .ConfigureAwait(false);

        var markedIdsInBatch = new List<Guid>();
        foreach (var pickTicket in pickTickets) {
          pickTicket.ReadyForAutoReleaseAtUtc = DateTime.UtcNow;
          markedIdsInBatch.Add(pickTicket.Id);

          stateChanges.Add(new PickTicketStateChange {
                                                       PickTicketId = pickTicket.Id,
                                                       BatchId = pickTicket.BatchId,
                                                       Status = PickTicketStateEventStatus.MarkedReadyForAutoRelease,
                                                       CurrentStatus = pickTicket.Status,
                                                       UpdatedUtc = pickTicket.ReadyForAutoReleaseAtUtc!.Value
                                                     });
        }

        // A chunk with no eligible tickets skips the database round trip.
        if (markedIdsInBatch.Count > 0) {
          await _db.SaveChangesAsync().ConfigureAwait(false);
          affectedIds.AddRange(markedIdsInBatch);
        }
      }

      // If a later chunk's save throws, earlier chunks stay committed and no event is published
      // for them.
      if (stateChanges.Count > 0) {
        await _publisher.Publish(new BulkPickTicketStateChangedEvent(stateChanges)).ConfigureAwait(false);
      }

      return affectedIds;
    }
  }
}
