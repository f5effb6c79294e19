/*
 * Moves order lines between carts picked by label, and clears a cart, using set-based
 * ExecuteUpdateAsync statements that run straight against the database instead of through tracked
 * entities. Each clear or move first copies an order detail's CurrentCartId into PreviousCartId
 * and only then overwrites CurrentCartId, so every affected line records the cart it left. Both
 * move methods follow one flow: validate and normalise the labels, resolve both carts, check that
 * the source holds lines, then either return ConfirmationRequired without writing anything or run
 * the updates and report how many lines moved. Failures come back as ErrorOr values, not
 * exceptions.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Carts.Models;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy implementation of <see cref="IOldOrderMgmtCartOrderService"/>.
/// Performs targeted bulk updates via execute_update to clear or move the cart columns
/// on order details, PO detail receipts, order headers and batches; no row is deleted.
/// </summary>
[Obsolete("Use CartOrderService instead. This class will be removed after all clients are migrated to the new order management functionality.")]
public class OldOrderMgmtCartOrderService : IOldOrderMgmtCartOrderService
{
    /// <summary>
    /// Context that every query and bulk update in this class runs against; it is injected and not
    /// disposed here.
    /// </summary>
    private readonly ManagerContext _db;

    public OldOrderMgmtCartOrderService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Detaches everything from the cart with the given id: lines keep it as PreviousCartId and
    /// lose CurrentCartId, receipts lose ReceivedCartId and batches lose CartId. Returns NotFound,
    /// with nothing changed, when no cart has that id.
    /// </summary>
    public async Task<ErrorOr<Success>> ClearAsync(int cartId)
    {
        var cart = await _db.Carts
            .Include(c => c.PreviousCartOrderDetails)
            .Include(c => c.CurrentCartOrderDetails)
            .Include(c => c.PoDetailReceipts)
            .FirstOrDefaultAsync(c => c.Id == cartId)
            .ConfigureAwait(false);
        if (cart == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart.");
        }

        // Must run before the clearing update below. Both use the same filter, so if CurrentCartId
        // were nulled first, no line would match here and the cart id to copy would already be
        // gone.
        await _db.OrderDetails
            .Where(od => od.CurrentCartId == cartId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(od => od.PreviousCartId, od => od.CurrentCartId))
            .ConfigureAwait(false);

        await _db.OrderDetails
            .Where(od => od.CurrentCartId == cartId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(od => od.CurrentCartId, (int?)null))
            .ConfigureAwait(false);

        await _db.PoDetailReceipts
            .Where(pdr => pdr.ReceivedCartId == cartId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(pdr => pdr.ReceivedCartId, (int?)null))
            .ConfigureAwait(false);

        await _db.Batches
            .Where(b => b.CartId == cartId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(b => b.CartId, (int?)null))
            .ConfigureAwait(false);

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Moves one order's lines from the cart labelled fromCart to the cart labelled toCart. With
    /// confirmed false and another order's lines on the destination, it returns
    /// ConfirmationRequired and writes nothing. Calling again with confirmed true skips that check.
    /// </summary>
    public async Task<ErrorOr<MoveOrderToCartResult>> MoveOrderToCartAsync(int orderId, string fromCart, string toCart, bool confirmed)
    {
        if (string.IsNullOrWhiteSpace(fromCart) || string.IsNullOrWhiteSpace(toCart))
        {
            return Error.Validation("General.Validation", "Source and destination cart labels are required.");
        }

        // Labels match case-insensitively once the input is trimmed. For example, ' cart-a ' and
        // 'CART-A' both become 'CART-A', so the check below rejects them as the same cart.
        var fromLabel = fromCart.Trim().ToUpper();
        var toLabel = toCart.Trim().ToUpper();
        if (fromLabel == toLabel)
        {
            return Error.Validation("General.Validation", "Source and destination carts are the same.");
        }

        // ToUpper is applied to the stored label inside the query, so labels stored in any case
        // match the upper-cased input.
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

        // The order must currently have lines on the source cart.
        var hasLinesOnSource = await _db.OrderDetails
            .AnyAsync(od => od.OrderHeaderId == orderId && od.CurrentCartId == sourceId)
            .ConfigureAwait(false);
        if (!hasLinesOnSource)
        {
            return Error.NotFound("General.NotFound", $"No lines from this order are on cart '{source.Label}'.");
        }

        // Warn when the destination already holds a *different* order's lines
        // (lines for this order are expected).
        if (!confirmed)
        {
            var destinationHasOtherOrdersLines = await _db.OrderDetails
                .AnyAsync(od => od.CurrentCartId == destinationId && od.OrderHeaderId != orderId)
                .ConfigureAwait(false);
            if (destinationHasOtherOrdersLines)
            {
                return new MoveOrderToCartResult
                {
                    Status = MoveOrderToCartStatus.ConfirmationRequired,
                    ToCartLabel = destination.Label,
                };
            }
        }

        // MovedLineCount comes from this first update. Its filter matches exactly the rows the
        // next statement moves, so three of this order's lines on the source give a count of 3.
        var movedLineCount = await _db.OrderDetails
            .Where(od => od.OrderHeaderId == orderId && od.CurrentCartId == sourceId)
            .ExecuteUpdateAsync(x =>
            {
                x.SetProperty(od => od.PreviousCartId, od => od.CurrentCartId);
            })
            .ConfigureAwait(false);

        // Still matches the same rows, because the previous statement changed only PreviousCartId
        // and left CurrentCartId as it was.
        await _db.OrderDetails
            .Where(od => od.OrderHeaderId == orderId && od.CurrentCartId == sourceId)
            .ExecuteUpdateAsync(x =>
            {
                x.SetProperty(od => od.CurrentCartId, destinationId);
            })
            .ConfigureAwait(false);

        // Detag only this order's batch; its batch, compartment and cart type references are cleared.
        await _db.OrderHeaders
            .Where(oh => oh.Id == orderId && oh.BatchId != null)
            .ExecuteUpdateAsync(x => x
                .SetProperty(oh => oh.BatchId, (int?)null)
                .SetProperty(oh => oh.CartCompartmentId, (int?)null)
                .SetProperty(oh => oh.CartTypeId, (int?)null))
            .ConfigureAwait(false);

        return new MoveOrderToCartResult
        {
            Status = MoveOrderToCartStatus.Moved,
            MovedLineCount = movedLineCount,
            ToCartLabel = destination.Label,
        };
    }

    /// <summary>
    /// Moves every line on the source cart, whatever its order, to the destination. When the source
    /// has a batch, confirmed overrides nothing: the destination must support every required cart
    /// type and hold no lines or batch, or a Conflict is returned. Without a batch, an occupied
    /// destination only needs confirmation.
    /// </summary>
    public async Task<ErrorOr<MoveOrderToCartResult>> MoveAllOrdersOnCartToCartAsync(string fromCart, string toCart, bool confirmed)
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

        // True when at least one line sits on the source cart. An empty source returns NotFound
        // before any check on the destination.
        var sourceLineCount = await _db.OrderDetails
            .AnyAsync(od => od.CurrentCartId == sourceId)
            .ConfigureAwait(false);
        if (!sourceLineCount)
        {
            return Error.NotFound("General.NotFound", $"Cart '{source.Label}' has no order lines to move.");
        }

        var sourceHasBatch = await _db.Batches.AnyAsync(b => b.CartId == sourceId).ConfigureAwait(false);
        if (sourceHasBatch)
        {
            // Collects the distinct cart types of orders whose batch is on the source cart.
            // Headers without a CartTypeId add no requirement.
            var requiredCartTypeIds = await _db.OrderHeaders
                .Where(oh => oh.BatchId != null && oh.Batch.CartId == sourceId && oh.CartTypeId != null)
                .Select(oh => oh.CartTypeId!.Value)
                .Distinct()
                .ToArrayAsync()
                .ConfigureAwait(false);

            var destCartTypeIds = await _db.Carts
                .Where(c => c.Id == destinationId)
                .SelectMany(c => c.CartTypes.Select(ct => ct.Id))
                .ToArrayAsync()
                .ConfigureAwait(false);

            // Set difference of required types minus the destination's types. Required {3, 5}
            // against destination {3} leaves {5} and fails. If no header has a cart type, the list
            // is empty and the check passes.
            var missingCartTypeIds = requiredCartTypeIds.Except(destCartTypeIds).ToArray();
            if (missingCartTypeIds.Any())
            {
                return Error.Conflict("General.Conflict", $"Cart '{source.Label}' has a batch; the destination cart must support the batch's cart type.");
            }

            var destHasItems = await _db.OrderDetails.AnyAsync(od => od.CurrentCartId == destinationId).ConfigureAwait(false);
            // The || short-circuits, so the batch query runs only when the destination has no
            // lines. Either lines or a batch make the destination count as occupied.
            var destHasBatch = destHasItems || await _db.Batches.AnyAsync(b => b.CartId == destinationId).ConfigureAwait(false);
            if (destHasBatch)
            {
                return Error.Conflict("General.Conflict", $"Cart '{source.Label}' has a batch; the destination cart must be empty.");
            }
        }
        else if (!confirmed)
        {
            var destHasItems = await _db.OrderDetails.AnyAsync(od => od.CurrentCartId == destinationId).ConfigureAwait(false);
            if (destHasItems)
            {
                return new MoveOrderToCartResult
                {
                    Status = MoveOrderToCartStatus.ConfirmationRequired,
                    ToCartLabel = destination.Label,
                };
            }
        }

        // Uses the same two-step order as MoveOrderToCartAsync: copy into PreviousCartId first,
        // then set CurrentCartId. Here it covers every line on the source cart.
        var movedLineCount = await _db.OrderDetails
            .Where(od => od.CurrentCartId == sourceId)
            .ExecuteUpdateAsync(x =>
            {
                x.SetProperty(od => od.PreviousCartId, od => od.CurrentCartId);
            })
            .ConfigureAwait(false);

        await _db.OrderDetails
            .Where(od => od.CurrentCartId == sourceId)
            .ExecuteUpdateAsync(x =>
            {
                x.SetProperty(od => od.CurrentCartId, destinationId);
            })
            .ConfigureAwait(false);

        // The source batch follows its lines to the destination. Order headers keep their BatchId
        // in this path, whereas the single-order move clears it.
        if (sourceHasBatch)
        {
            await _db.Batches
                .Where(b => b.CartId == sourceId)
                .ExecuteUpdateAsync(x =>
                {
                    x.SetProperty(b => b.CartId, destinationId);
                })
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
