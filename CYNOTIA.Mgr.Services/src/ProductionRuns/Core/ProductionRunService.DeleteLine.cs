/*
 * Deletes a production run line only when it has no production or consumption records, saves the
 * removal, then publishes a state-changed event for the line's run. Two private helpers follow:
 * one caps a component consumption against the line's resolved BOM, the other looks up a lot
 * number by id.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst.Events.ProductionRuns;
using CYNOTIA.Mgr.Services.ItemBoms;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using CYNOTIA.Cmn.Services;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core
{
	public partial class ProductionRunService : ProductionRunServiceBase, IProductionRunService
	{
		/// <summary>
		/// Deletes a run line and its production/consumption activity.
		/// </summary>
		public async Task<ErrorOr<Success>> DeleteLineAsync(Guid lineId, CancellationToken cancellationToken = default)
		{
			var runLine = await _db.ProductionRunLines
				.FirstOrDefaultAsync(l => l.Id == lineId, cancellationToken)
				.ConfigureAwait(false);
			if (runLine is null)
			{
				return ProductionRunErrors.LineNotFound;
			}

			// Activity is checked with a separate database query because the Productions and
			// Consumptions collections are not loaded on the tracked line.
			if (await _db.ProductionRunLines.AnyAsync(
					l => l.Id == lineId
						&& (l.Productions.Any() || l.Consumptions.Any()),
					cancellationToken)
				.ConfigureAwait(false))
			{
				return ProductionRunErrors.LineHasActivity;
			}

			// The run id is read before removal so the event can still name the run.
			var runId = runLine.ProductionRunId;
			_db.ProductionRunLines.Remove(runLine);
			// Saving happens before publishing, so event handlers see the run without this line.
			await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
			// Deleting a line mutates component availability: re-project immediately.
			await _publisher.Publish(
				new ProductionRunStateChangedEvent(runId, orderId: null), cancellationToken).ConfigureAwait(false);
			return Result.Success;
		}

		/// <summary>
		/// When the line carries a resolved BOM, enforces BOM membership for (and caps) this
		/// consumption: <paramref name="addQuantity"/> plus the component's existing consumption on
		/// the line may not exceed <c>ceil(perKitQty × (1 + scrapFactor)) × quantity</c>. Lines
		/// without a resolved BOM are unconstrained (bare AP).
		/// </summary>
		async Task<ErrorOr<Success>> EnsureConsumptionWithinBomAsync(
			ProductionRunLine runLine, int componentItemMasterId, int addQuantity, CancellationToken cancellationToken)
		{
			if (runLine.SourceItemBomVersionId is not { } versionId)
			{
				return Result.Success;
			}

			// The BOM is resolved as of the current UTC time with no facility.
			var resolved = await _resolveBomService.ResolveFromVersionAsync(
				versionId, facilityId: null, DateTime.UtcNow, cancellationToken).ConfigureAwait(false);
			if (resolved.IsError)
			{
				return resolved.Errors;
			}

			var component = resolved.Value.Components
				.FirstOrDefault(c => c.ItemMasterId == componentItemMasterId);
			if (component is null)
			{
				return ProductionRunErrors.ComponentNotInBom(componentItemMasterId);
			}

			// Scrap is rounded up per kit before multiplying: EffectiveQuantity 2 with ScrapFactor
			// 0.1 gives ceil(2.2) = 3, and a line quantity of 5 gives a cap of 15.
			var perKit = (int)Math.Ceiling(component.EffectiveQuantity * (1 + component.ScrapFactor));
			var cap = perKit * runLine.Quantity;
			// Summing as int? makes an empty match yield null, which becomes 0.
			var existing = await _db.AssemblyConsumptions
				.Where(c => c.ProductionRunLineId == runLine.Id && c.ItemMasterId == componentItemMasterId)
				.SumAsync(c => (int?)c.Quantity, cancellationToken).ConfigureAwait(false) ?? 0;
			// With a cap of 15, existing 12 plus 4 gives 16, which is rejected.
			if (existing + addQuantity > cap)
			{
				return ProductionRunErrors.ExcessConsumption(componentItemMasterId, cap, existing);
			}

			return Result.Success;
		}

		async Task<string?> ResolveLotNumberAsync(int? lotId, CancellationToken cancellationToken)
		{
			if (lotId is not { } id)
			{
				return null;
			}

			// A lot id with no matching lot also returns null.
			return await _db.Lots.Where(l => l.Id == id).Select(l => l.LotNumber)
				.FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);
		}
	}
}
