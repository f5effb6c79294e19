/*
 * Resolves a scanned cart label into a PickingCart that carries only the cart's Id and Label. When
 * a cart with that label exists, it is checked against the optional pick ticket's context before
 * it is returned. It must not hold order or consolidation lines belonging elsewhere, hold PO
 * receipts, or sit on another batch, and its cart types and picking-process rules must fit. When
 * no cart matches, a stub cart is created through the cart service instead.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

/// <summary>
/// The main application service for controlling Picking Operations tasks.
/// </summary>
public partial class PickingService : IPickingService
{
	/// <summary>
	/// Failures come back as ErrorOr errors rather than exceptions; the first failing check wins
	/// and the rest are skipped.
	/// </summary>
	public async Task<ErrorOr<PickingCart>> AssignCart(string data, int userId, Guid? pickTicketId = null)
	{
		// Validation
		if (string.IsNullOrWhiteSpace(data))
		{
			return Error.Validation("General.Validation", "No data received.");
		}

		data = data.NormalizeScan();
		var appSettings = await _appSettingsService.GetSettingsAsync();

		// Upper-casing means the lookup matches carts whose stored Label is upper-case, while the
		// cart service below receives the normalized but not upper-cased text.
		var cartLabel = data.ToUpper();
		// AsSplitQuery issues separate queries for each included collection, which avoids one join
		// multiplying rows across the several collections.
		var existingCart = await _db.Carts.AsNoTracking()
					.Include(c => c.CartTypes)
					.Include(c => c.CurrentCartPickTicketLines).ThenInclude(ptl => ptl.PickTicket)
					.Include(c => c.CurrentCartConsolidationLines).ThenInclude(cl => cl.PickTicketLine).ThenInclude(ptl => ptl.PickTicket)
					.Include(c => c.PoDetailReceipts)
					.AsSplitQuery()
					.FirstOrDefaultAsync(c => c.Label == cartLabel);

		var stubCart = new PickingCart();
		if (existingCart != null)
		{
			// Get the current BatchId to ensure the cart is only assigned to this batch
			var currentBatchId = (Guid?)null;
			var currentCartTypeId = (int?)null;
			var currentPickingProcessId = (Guid?)null;

			// A pick ticket id that matches no row leaves all three context values null, so the
			// checks below behave as if no batch, cart type or process was set.
			if (pickTicketId.HasValue)
			{
				var currentPickTicket = await _db.PickTickets
					.AsNoTracking()
					.Where(pt => pt.Id == pickTicketId.Value)
					.Select(pt => new { pt.BatchId, pt.CartTypeId, pt.PickingProcessId })
					.FirstOrDefaultAsync();

				currentBatchId = currentPickTicket?.BatchId;
				currentCartTypeId = currentPickTicket?.CartTypeId;
				currentPickingProcessId = currentPickTicket?.PickingProcessId;
			}

			// Without a pick ticket id, any existing line conflicts. With one, every line must
			// share the ticket's batch, or belong to that ticket itself when it has no batch; a
			// single line from batch B while the ticket is in batch A rejects the cart.
			if (existingCart.CurrentCartPickTicketLines.Count > 0)
			{
				// Only return error if cart has lines from a different batch
				var allLinesMatchCurrentOwner = pickTicketId.HasValue &&
					(currentBatchId.HasValue
						? existingCart.CurrentCartPickTicketLines.All(ptl => ptl.PickTicket.BatchId == currentBatchId.Value)
						: existingCart.CurrentCartPickTicketLines.All(ptl => ptl.PickTicketId == pickTicketId.Value));

				if (!allLinesMatchCurrentOwner)
				{
					return Error.Conflict("General.Conflict", "Cart already has order lines associated with it and is unavailable. Cart must be cleared to continue.");
				}
			}

			if (existingCart.CurrentCartConsolidationLines.Count > 0)
			{
				// Only return error if cart has lines from a different batch
				var allLinesMatchCurrentOwner = pickTicketId.HasValue &&
					(currentBatchId.HasValue
						? existingCart.CurrentCartConsolidationLines.All(cl => cl.PickTicketLine.PickTicket.BatchId == currentBatchId.Value)
						: existingCart.CurrentCartConsolidationLines.All(cl => cl.PickTicketLine.PickTicketId == pickTicketId.Value));

				if (!allLinesMatchCurrentOwner)
				{
					return Error.Conflict("General.Conflict", "Cart already has consolidated lines associated with it and is unavailable. Cart must be cleared to continue.");
				}
			}

			// Receipts block the cart regardless of pick ticket context.
			if (existingCart.PoDetailReceipts.Count > 0)
			{
				return Error.Conflict("General.Conflict", "Cart already has PO receipts associated with it and is unavailable. Cart must be cleared to continue.");
			}
			// With no current batch, any batch referencing this cart counts as a conflict;
			// otherwise only batches other than the current one do.
			var isUsedInAnotherBatch = await _db.PickTicketBatches
				.AsNoTracking()
				.AnyAsync(b => b.CartId == existingCart.Id && (currentBatchId == null || b.Id != currentBatchId));

			if (isUsedInAnotherBatch)
			{
				return Error.Conflict("General.Conflict", "Cart is already assigned to another batch and is unavailable. Cart must be cleared to continue.");
			}

			// Validate cart type and processing area against current pick ticket context
			if (pickTicketId != null)
			{
				if (currentCartTypeId.HasValue)
				{
					var allowedCartTypeIds = existingCart.CartTypes.Select(c => c.Id).ToArray();
					// A cart with no cart types listed accepts any pick ticket cart type.
					if (allowedCartTypeIds.Length > 0 && !allowedCartTypeIds.Contains(currentCartTypeId.Value))
					{
						return Error.Conflict("General.Conflict", "Cart doesn't have a cart type that is assigned to this pick ticket.");
					}
				}

				// For a batch, the rules see every distinct picking process used by its tickets;
				// otherwise they see a single entry, the ticket's own process id, which may be
				// null.
				var conflictingPickTickets = currentBatchId.HasValue
					? await _db.PickTickets
						.AsNoTracking()
						.Where(pt => pt.BatchId == currentBatchId.Value)
						.Select(pt => pt.PickingProcessId)
						.Distinct()
						.ToListAsync()
					: [currentPickingProcessId];

				var rulesResult = await CartPickingProcessRules.EnsureCartAllowsAsync(_db, existingCart.Id, conflictingPickTickets);
				if (rulesResult.IsError)
				{
					return rulesResult.Errors;
				}
			}

			// Stub out the cart info
			stubCart.Id = existingCart.Id;
			stubCart.Label = existingCart.Label;
		}
		else
		{
			// Create the stub
			var createStubResult = await _cartService.CreateStubAsync(data, null);
			if (createStubResult.IsError)
			{
				return createStubResult.Errors;
			}

			// The new stub's label is taken as the upper-cased scan.
			stubCart.Id = createStubResult.Value;
			stubCart.Label = cartLabel;
		}

		return stubCart;
	}
}
