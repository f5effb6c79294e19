/*
 * Creates, renames and deletes carts in the ManagerContext, refusing blank labels and labels
 * another cart already uses. Create and update check the label through LabelTakenAsync before
 * writing, and create links cart types looked up by id. Delete refuses a cart that still holds
 * pick lines, consolidation lines, order details or PO receipts. It then clears references from
 * rows that only remember the cart, removes its picking process links and removes the cart with
 * its cart type links. Blank labels, missing rows and label clashes come back as ErrorOr errors.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;

namespace CYNOTIA.Mgr.Services.Carts;

/// <summary>
/// Default implementation of ICartService. Labels are unique, compared trimmed and upper-cased as
/// the cart moves compare them; a cart is deleted only once nothing is on it.
/// </summary>
public class CartService : ICartService
{
    private readonly ManagerContext _db;

    public CartService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<int>> CreateAsync(Cart cart)
    {
        if (string.IsNullOrWhiteSpace(cart.Label))
        {
            return Error.Validation("General.Validation", "Cart label can't be blank.");
        }

        // Null is passed as the excluded id, so any existing cart with a matching label blocks the
        // create.
        if (await LabelTakenAsync(cart.Label, null).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A cart already exists with the same label.");
        }

        // Cart types given on the cart are linked by id; unknown ids are refused.
        var cartTypeIds = cart.CartTypes.Select(ct => ct.Id).Distinct().ToList();
        // Duplicate ids are collapsed first so the count check compares like with like. Given ids
        // 3, 3 and 7, the distinct list is 3 and 7; if only type 3 exists the query returns one
        // row, 1 ≠ 2, and NotFound is returned. An empty list matches zero rows and the cart is
        // created without types.
        var cartTypes = await _db.CartTypes.Where(ct => cartTypeIds.Contains(ct.Id)).ToListAsync().ConfigureAwait(false);
        if (cartTypes.Count != cartTypeIds.Count)
        {
            return Error.NotFound("General.NotFound", "Could not find cart type.");
        }

        // A new entity is built from the argument, so only the label, the staging location and the
        // looked-up tracked cart types are written. A null staging location is stored as an empty
        // string.
        var entity = new Cart
        {
            Label = cart.Label,
            StagingLocation = cart.StagingLocation ?? string.Empty,
        };
        foreach (var cartType in cartTypes)
        {
            entity.CartTypes.Add(cartType);
        }

        _db.Carts.Add(entity);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The id is read after the save, once the key has been set on the tracked entity.
        return entity.Id;
    }

    public async Task<ErrorOr<int>> CreateStubAsync(string label, int? cartTypeId)
    {
        if (string.IsNullOrWhiteSpace(label))
        {
            return Error.Validation("General.Validation", "Cart label can't be blank.");
        }

        if (await LabelTakenAsync(label, null).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A cart already exists with the same label.");
        }

        var cart = new Cart
        {
            Label = label,
            StagingLocation = string.Empty,
        };

        // A null type id makes a cart with no types. A type id that matches no cart type returns
        // NotFound before anything is saved.
        if (cartTypeId is not null)
        {
            var cartType = await _db.CartTypes.FirstOrDefaultAsync(ct => ct.Id == cartTypeId).ConfigureAwait(false);
            if (cartType == null)
            {
                return Error.NotFound("General.NotFound", "Could not find cart type.");
            }

            cart.CartTypes.Add(cartType);
        }

        _db.Carts.Add(cart);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return cart.Id;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(Cart cart)
    {
        if (string.IsNullOrWhiteSpace(cart.Label))
        {
            return Error.Validation("General.Validation", "Cart label can't be blank.");
        }

        // The entity is loaded tracked, so the assignments below are written by SaveChangesAsync.
        // Cart types on the argument are not touched.
        var entity = await _db.Carts.FirstOrDefaultAsync(c => c.Id == cart.Id).ConfigureAwait(false);
        if (entity == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart.");
        }

        // The cart's own id is excluded, so keeping its label or changing only its case is allowed.
        if (await LabelTakenAsync(cart.Label, cart.Id).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A cart already exists with the same label.");
        }

        entity.Label = cart.Label;
        entity.StagingLocation = cart.StagingLocation ?? string.Empty;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int cartId)
    {
        var cart = await _db.Carts
            .Include(c => c.CartTypes)
            .FirstOrDefaultAsync(c => c.Id == cartId)
            .ConfigureAwait(false);
        if (cart == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart.");
        }

        // The checks are chained with ||, so a later query runs only when the earlier ones found
        // nothing. Any single hit blocks the delete.
        var carriesWork = await _db.PickTicketLines.AnyAsync(l => l.CurrentCartId == cartId).ConfigureAwait(false)
            || await _db.PickTicketConsolidationLines.AnyAsync(l => l.CurrentCartId == cartId).ConfigureAwait(false)
            || await _db.OrderDetails.AnyAsync(od => od.CurrentCartId == cartId).ConfigureAwait(false)
            || await _db.PoDetailReceipts.AnyAsync(pdr => pdr.ReceivedCartId == cartId).ConfigureAwait(false);
        if (carriesWork)
        {
            return Error.Conflict("General.Conflict", "Can't delete cart because it is carrying lines or receipts. Clear it first.");
        }

        // Rows that only remember the cart (previous cart, old batches) drop the reference before
        // the cart goes; picking process links and cart type links go with the cart.
        await _db.PickTicketLines
            .Where(l => l.PreviousCartId == cartId)
            .ExecuteUpdateAsync(x => x.SetProperty(l => l.PreviousCartId, (int?)null))
            .ConfigureAwait(false);
        // ExecuteUpdateAsync and ExecuteDeleteAsync run as their own statements right away,
        // outside the change tracker, so these rows change before SaveChangesAsync removes the
        // cart below.
        await _db.PickTicketConsolidationLines
            .Where(l => l.PreviousCartId == cartId)
            .ExecuteUpdateAsync(x => x.SetProperty(l => l.PreviousCartId, (int?)null))
            .ConfigureAwait(false);
        await _db.OrderDetails
            .Where(od => od.PreviousCartId == cartId)
            .ExecuteUpdateAsync(x => x.SetProperty(od => od.PreviousCartId, (int?)null))
            .ConfigureAwait(false);
        await _db.PickTicketBatches
            .Where(b => b.CartId == cartId)
            .ExecuteUpdateAsync(x => x.SetProperty(b => b.CartId, (int?)null))
            .ConfigureAwait(false);
        await _db.Batches
            .Where(b => b.CartId == cartId)
            .ExecuteUpdateAsync(x => x.SetProperty(b => b.CartId, (int?)null))
            .ConfigureAwait(false);
        await _db.PickingProcessesToCarts
            .Where(pc => pc.CartId == cartId)
            .ExecuteDeleteAsync()
            .ConfigureAwait(false);

        // Clearing the collection loaded by Include marks the cart type links for removal in the
        // same save as the cart.
        cart.CartTypes.Clear();
        _db.Carts.Remove(cart);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    private Task<bool> LabelTakenAsync(string label, int? exceptCartId)
    {
        // The candidate is trimmed and upper-cased, but the stored label is only upper-cased. For
        // example, " cart a " becomes "CART A" and matches a stored "Cart A". With exceptCartId
        // set, the cart with that id is ignored.
        var normalized = label.Trim().ToUpper();
        return _db.Carts.AnyAsync(c => c.Label.ToUpper() == normalized && (exceptCartId == null || c.Id != exceptCartId));
    }
}
