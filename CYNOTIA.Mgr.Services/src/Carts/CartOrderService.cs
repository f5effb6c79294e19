using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Carts.Models;

namespace CYNOTIA.Mgr.Services.Carts;

/// <summary>
/// Default implementation of ICartOrderService, the pick ticket counterpart of the legacy
/// OldOrderMgmtCartOrderService. Clearing and moving are set-based updates of the cart columns of
/// pick ticket lines, consolidation lines, PO receipts and batches; no row is deleted. A line taken
/// off a cart keeps that cart as its previous cart.
/// </summary>
public class CartOrderService : ICartOrderService
{
    private readonly ManagerContext _db;

    public CartOrderService(ManagerContext db)
    {
        _db = db;
    }

    public Task<ErrorOr<ClearCartResult>> ClearAsync(int cartId) => ClearCoreAsync(cartId, clearOrderLines: true, clearPoReceipts: true);

    public Task<ErrorOr<ClearCartResult>> ClearOrderLinesAsync(int cartId) => ClearCoreAsync(cartId, clearOrderLines: true, clearPoReceipts: false);

    public Task<ErrorOr<ClearCartResult>> ClearPoReceiptsAsync(int cartId) => ClearCoreAsync(cartId, clearOrderLines: false, clearPoReceipts: true);

    private async Task<ErrorOr<ClearCartResult>> ClearCoreAsync(int cartId, bool clearOrderLines, bool clearPoReceipts)
    {
        var cart = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Id == cartId).ConfigureAwait(false);
        if (cart == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart.");
        }

        var result = new ClearCartResult { CartLabel = cart.Label };

        if (clearOrderLines)
        {
            // Previous cart is stamped while the current cart still matches, so the stamp must run
            // before the clear.
            result.ClearedOrderLineCount += await _db.PickTicketLines
                .Where(l => l.CurrentCartId == cartId)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(l => l.PreviousCartId, l => l.CurrentCartId)
                    .SetProperty(l => l.CurrentCartId, (int?)null))
                .ConfigureAwait(false);

            result.ClearedOrderLineCount += await _db.PickTicketConsolidationLines
                .Where(l => l.CurrentCartId == cartId)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(l => l.PreviousCartId, l => l.CurrentCartId)
                    .SetProperty(l => l.CurrentCartId, (int?)null))
                .ConfigureAwait(false);

            // A batch riding on the cart leaves it together with its lines.
            await _db.PickTicketBatches
                .Where(b => b.CartId == cartId)
                .ExecuteUpdateAsync(x => x.SetProperty(b => b.CartId, (int?)null))
                .ConfigureAwait(false);
        }

        if (clearPoReceipts)
        {
            result.ClearedPoReceiptCount = await _db.PoDetailReceipts
                .Where(pdr => pdr.ReceivedCartId == cartId)
                .ExecuteUpdateAsync(x => x.SetProperty(pdr => pdr.ReceivedCartId, (int?)null))
                .ConfigureAwait(false);
        }

        return result;
    }

    public async Task<ErrorOr<MoveOrderToCartResult>> MovePickTicketToCartAsync(Guid pickTicketId, string? fromCart, string? toCart, bool confirmed)
    {
        var hasFrom = !string.IsNullOrWhiteSpace(fromCart);
        var hasTo = !string.IsNullOrWhiteSpace(toCart);
        if (!hasFrom && !hasTo)
        {
            return Error.Validation("General.Validation", "A source or destination cart label is required.");
        }

        // Labels are compared trimmed and upper-cased, so " a1" and "A1" are the same cart.
        var fromLabel = hasFrom ? fromCart!.Trim().ToUpper() : null;
        var toLabel = hasTo ? toCart!.Trim().ToUpper() : null;
        if (hasFrom && hasTo && fromLabel == toLabel)
        {
            return Error.Validation("General.Validation", "Source and destination carts are the same.");
        }

        var pickTicket = await _db.PickTickets.AsNoTracking()
            .Include(pt => pt.Batch)
            .FirstOrDefaultAsync(pt => pt.Id == pickTicketId)
            .ConfigureAwait(false);
        if (pickTicket == null)
        {
            return Error.NotFound("General.NotFound", "Could not find pick ticket.");
        }

        Cart? source = null;
        if (hasFrom)
        {
            source = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Label.ToUpper() == fromLabel).ConfigureAwait(false);
            if (source == null)
            {
                return Error.NotFound("General.NotFound", $"Source cart '{fromCart}' not found.");
            }
        }

        Cart? destination = null;
        if (hasTo)
        {
            destination = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Label.ToUpper() == toLabel).ConfigureAwait(false);
            if (destination == null)
            {
                return Error.NotFound("General.NotFound", $"Destination cart '{toCart}' not found.");
            }
        }

        int? sourceId = source?.Id;
        int? destinationId = destination?.Id;

        // Without a source cart every line of the ticket not yet on the destination moves, from
        // whatever cart (or none) it is on. With a source cart only the lines on it move.
        var lines = _db.PickTicketLines.Where(l => l.PickTicketId == pickTicketId
            && (sourceId == null ? l.CurrentCartId != destinationId : l.CurrentCartId == sourceId));

        if (!await lines.AnyAsync().ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", source == null
                ? "This pick ticket has no lines to move."
                : $"No lines from this pick ticket are on cart '{source.Label}'.");
        }

        // Warn when the destination already holds another pick ticket's lines.
        if (!confirmed && destinationId != null)
        {
            var destinationHasOtherLines = await _db.PickTicketLines
                .AnyAsync(l => l.CurrentCartId == destinationId && l.PickTicketId != pickTicketId)
                .ConfigureAwait(false);
            if (destinationHasOtherLines)
            {
                return new MoveOrderToCartResult
                {
                    Status = MoveOrderToCartStatus.ConfirmationRequired,
                    ToCartLabel = destination!.Label,
                };
            }
        }

        // Lines that were on a cart remember it as their previous cart; lines on no cart keep
        // their previous cart. Both columns are set in one statement from the old values.
        var movedLineCount = await lines
            .ExecuteUpdateAsync(x => x
                .SetProperty(l => l.PreviousCartId, l => l.CurrentCartId ?? l.PreviousCartId)
                .SetProperty(l => l.CurrentCartId, destinationId))
            .ConfigureAwait(false);

        // A ticket moved on its own leaves its cart batch: the batch, compartment and cart type
        // references are cleared, as the legacy single-order move does.
        if (pickTicket.Batch != null && pickTicket.Batch.CartId != null)
        {
            await _db.PickTickets
                .Where(pt => pt.Id == pickTicketId)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(pt => pt.BatchId, (Guid?)null)
                    .SetProperty(pt => pt.CartCompartmentId, (int?)null)
                    .SetProperty(pt => pt.CartTypeId, (int?)null))
                .ConfigureAwait(false);
        }

        return new MoveOrderToCartResult
        {
            Status = MoveOrderToCartStatus.Moved,
            MovedLineCount = movedLineCount,
            ToCartLabel = destination?.Label,
        };
    }

    public async Task<ErrorOr<MoveOrderToCartResult>> MoveAllToCartAsync(string fromCart, string toCart, bool confirmed)
    {
        if (string.IsNullOrWhiteSpace(fromCart) || string.IsNullOrWhiteSpace(toCart))
        {
            return Error.Validation("General.Validation", "Source and destination cart labels are required.");
        }

        var fromLabel = fromCart.Trim().ToUpper();
        var toLabel = toCart.Trim().ToUpper();
        if (fromLabel == toLabel)
        {
            return Error.Validation("General.Validation", "Source and destination carts are the same.");
        }

        var source = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Label.ToUpper() == fromLabel).ConfigureAwait(false);
        if (source == null)
        {
            return Error.NotFound("General.NotFound", $"Source cart '{fromCart}' not found.");
        }

        var destination = await _db.Carts.AsNoTracking().FirstOrDefaultAsync(c => c.Label.ToUpper() == toLabel).ConfigureAwait(false);
        if (destination == null)
        {
            return Error.NotFound("General.NotFound", $"Destination cart '{toCart}' not found.");
        }

        var sourceId = source.Id;
        var destinationId = destination.Id;

        var sourceHasLines = await _db.PickTicketLines.AnyAsync(l => l.CurrentCartId == sourceId).ConfigureAwait(false)
            || await _db.PickTicketConsolidationLines.AnyAsync(l => l.CurrentCartId == sourceId).ConfigureAwait(false);
        if (!sourceHasLines)
        {
            return Error.NotFound("General.NotFound", $"Cart '{source.Label}' has no order lines to move.");
        }

        var destHasItems = await _db.PickTicketLines.AnyAsync(l => l.CurrentCartId == destinationId).ConfigureAwait(false)
            || await _db.PickTicketConsolidationLines.AnyAsync(l => l.CurrentCartId == destinationId).ConfigureAwait(false);

        var sourceHasBatch = await _db.PickTicketBatches.AnyAsync(b => b.CartId == sourceId).ConfigureAwait(false);
        if (sourceHasBatch)
        {
            // Every cart type required by tickets of batches on the source cart must be one the
            // destination supports; tickets with no cart type require nothing.
            var requiredCartTypeIds = await _db.PickTickets
                .Where(pt => pt.BatchId != null && pt.Batch!.CartId == sourceId && pt.CartTypeId != null)
                .Select(pt => pt.CartTypeId!.Value)
                .Distinct()
                .ToArrayAsync()
                .ConfigureAwait(false);

            var destCartTypeIds = await _db.Carts
                .Where(c => c.Id == destinationId)
                .SelectMany(c => c.CartTypes.Select(ct => ct.Id))
                .ToArrayAsync()
                .ConfigureAwait(false);

            if (requiredCartTypeIds.Except(destCartTypeIds).Any())
            {
                return Error.Conflict("General.Conflict", $"Cart '{source.Label}' has a batch; the destination cart must support the batch's cart type.");
            }

            // With a batch on the source cart the destination must be empty; confirmation can't
            // override this.
            var destHasBatch = destHasItems || await _db.PickTicketBatches.AnyAsync(b => b.CartId == destinationId).ConfigureAwait(false);
            if (destHasBatch)
            {
                return Error.Conflict("General.Conflict", $"Cart '{source.Label}' has a batch; the destination cart must be empty.");
            }
        }
        else if (!confirmed && destHasItems)
        {
            return new MoveOrderToCartResult
            {
                Status = MoveOrderToCartStatus.ConfirmationRequired,
                ToCartLabel = destination.Label,
            };
        }

        var movedLineCount = await _db.PickTicketLines
            .Where(l => l.CurrentCartId == sourceId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(l => l.PreviousCartId, l => l.CurrentCartId)
                .SetProperty(l => l.CurrentCartId, destinationId))
            .ConfigureAwait(false);

        movedLineCount += await _db.PickTicketConsolidationLines
            .Where(l => l.CurrentCartId == sourceId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(l => l.PreviousCartId, l => l.CurrentCartId)
                .SetProperty(l => l.CurrentCartId, destinationId))
            .ConfigureAwait(false);

        // The batch follows its lines; its tickets keep their batch, compartment and cart type.
        if (sourceHasBatch)
        {
            await _db.PickTicketBatches
                .Where(b => b.CartId == sourceId)
                .ExecuteUpdateAsync(x => x.SetProperty(b => b.CartId, destinationId))
                .ConfigureAwait(false);
        }

        return new MoveOrderToCartResult
        {
            Status = MoveOrderToCartStatus.Moved,
            MovedLineCount = movedLineCount,
            ToCartLabel = destination.Label,
        };
    }
}
