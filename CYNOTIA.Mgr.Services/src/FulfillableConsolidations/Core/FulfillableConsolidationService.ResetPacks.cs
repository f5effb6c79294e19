/*
 * Returns a consolidation to an unpacked, available state. It loads the consolidation with its
 * lines, packs, pick ticket lines and order fulfillments, and refuses the reset if any line is
 * active on a device. Otherwise, inside one transaction, it deletes shipping package items and
 * packs, reopens and deactivates shipping packages, clears line packing fields, restores carts and
 * writes a history log. State-change events are published only after the commit; with nothing
 * packed it returns success without writing.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core
{
	public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
	{
		/// <inheritdoc />
		public async Task<ErrorOr<Success>> ResetPacksAsync(Guid consolidationId, string updatedBy)
		{
			if (string.IsNullOrWhiteSpace(updatedBy))
			{
				return Error.Validation(description: "User associated with the operation can't be blank.");
			}

			// Lines are included twice so that both Packs (reached through the cast to the
			// concrete line type) and PickTicketLine are loaded, because the reset loop reads
			// both.
			var consolidation = await _db.FulfillableConsolidations
				.Include(c => c.Lines)
				.ThenInclude(l => ((FulfillableConsolidationLine)l).Packs)
				.Include(c => c.Lines)
				.ThenInclude(l => l.PickTicketLine)
				.Include(c => c.OrderFulfillments)
				.FirstOrDefaultAsync(c => c.Id == consolidationId)
				.ConfigureAwait(false);

			if (consolidation == null)
			{
				return FulfillableConsolidationErrors.NotFound;
			}

			var lines = consolidation.Lines.OfType<FulfillableConsolidationLine>().ToList();

			// A single active line blocks the reset for the whole consolidation.
			if (lines.Any(l => l.PackActive))
			{
				return Error.Validation(description: $"Cannot reset packs for consolidation {consolidation.PickTicketConsolidationNumber} because it is active on a device.");
			}

			// A partially packed line with no packs still needs its status cleared, so either
			// condition starts the reset; if neither holds, nothing is written.
			if (lines.Any(l => l.Packs.Count > 0) || lines.Any(l => l.PackStatus == PackStatus.PartiallyPacked))
			{
				var lineIds = lines.Select(l => l.Id).ToList();
				var allPacks = lines.SelectMany(l => l.Packs);
				// Summed before the packs are removed, so packs of 3 and 2 are logged as "5".
				var retPacks = allPacks.Sum(p => p.Quantity);
				var timestamp = DateTime.UtcNow;

				// ExecuteDeleteAsync and ExecuteUpdateAsync hit the database immediately,
				// bypassing the change tracker. The transaction binds them to the later
				// SaveChangesAsync, and disposing it uncommitted rolls them back.
				await using var transaction = await _db.Database.BeginTransactionAsync().ConfigureAwait(false);

				await _db.ShippingPackageItems
					.Where(spi => lineIds.Contains(spi.FulfillableConsolidationLineId))
					.ExecuteDeleteAsync()
					.ConfigureAwait(false);

				_db.Packs.RemoveRange(lines.SelectMany(l => l.Packs).ToList());

				await _db.ShippingPackages
					.Where(sp => sp.OrderFulfillment.FulfillableConsolidationId == consolidationId)
					.ExecuteUpdateAsync(x => x
						.SetProperty(sp => sp.Status, ShippingPackageStatus.Open)
						.SetProperty(sp => sp.IsActive, false))
					.ConfigureAwait(false);

				consolidation.Status = PickTicketConsolidationStatus.Available;
				consolidation.CompletedUtc = null;
				consolidation.InProgressUtc = null;
				consolidation.UpdatedBy = updatedBy;
				consolidation.UpdatedDateTime = timestamp;

				foreach (var line in lines)
				{
					line.PackStatus = 0;
					line.PackActive = false;
					line.PackedBy = null;
					line.PackingStartedUtc = null;
					line.PackingCompletedUtc = null;
					line.DeviceId = null;
					line.UpdatedBy = updatedBy;
					line.UpdatedDateTime = timestamp;

					// A cart is restored only when the current one is empty. For example, current
					// null and previous 7 becomes current 7 and previous null, while a line with a
					// current cart keeps it.
					if (!line.CurrentCartId.HasValue && line.PreviousCartId.HasValue)
					{
						line.CurrentCartId = line.PreviousCartId;
						line.PreviousCartId = null;
					}

					if (!line.PickTicketLine.CurrentCartId.HasValue && line.PickTicketLine.PreviousCartId.HasValue)
					{
						line.PickTicketLine.CurrentCartId = line.PickTicketLine.PreviousCartId;
						line.PickTicketLine.PreviousCartId = null;
					}
				}

				_db.HistoryLogs.Add(new HistoryLog
				{
					Type = HistoryLogRecordType.ResetPacks,
					OrderNumber = consolidation.PickTicketConsolidationNumber,
					Qty1 = retPacks.ToString(),
					DateTime1 = timestamp,
					RecordDateTime = timestamp,
					User = updatedBy
				});

				await _db.SaveChangesAsync().ConfigureAwait(false);
				await transaction.CommitAsync().ConfigureAwait(false);

				// Published after the commit so that handlers observe the saved state.
				await _publisher.Publish(new PickTicketConsolidationStateChangedEvent(consolidation.Id, consolidation.Type)).ConfigureAwait(false);

				if (consolidation.OrderFulfillments.Count > 0)
				{
					await _publisher.Publish(new Abst.Events.OrderFulfillments.OrderFulfillmentStateChangedEvent(
						consolidation.OrderFulfillments.Select(of => new Abst.Events.OrderFulfillments.OrderFulfillmentStateChange(of.Id, of.OrderId)).ToArray()))
						.ConfigureAwait(false);
				}

				return Result.Success;
			}

			return Result.Success;
		}
	}
}
