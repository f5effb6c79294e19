/*
 * Creates cart types and deletes them, working through the injected database context. Creation
 * checks the request, saves the cart type and then adds one compartment for each row and column of
 * its grid. Deletion refuses while any assigned order is incomplete. Otherwise it detaches orders
 * from the type's compartments and from the type itself, then removes the type.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.CartTypes.Models;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.CartTypes;

public partial class CartTypeService : ICartTypeService
{
    private readonly ManagerContext _db;

    public CartTypeService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<int>> CreateAsync(AddCartType data)
    {
        if (string.IsNullOrWhiteSpace(data.Name))
        {
            return Error.Validation("General.Validation", "Cart type name can't be blank.");
        }

        if (data.Rows < 1)
        {
            return Error.Validation("General.Validation", "Cart type must have at least one row.");
        }

        if (data.Columns < 1)
        {
            return Error.Validation("General.Validation", "Cart type must have at least one column.");
        }

        // The limit is on the total number of compartments, so 20 rows by 25 columns (500) passes
        // and 20 by 26 (520) is rejected.
        if (data.Rows * data.Columns > 500)
        {
            return Error.Validation("General.Validation", "Cart sizes are limited to 500 orders. If you feel that a larger cart size is needed, please reach out to support@cartvendor.example for assistance.");
        }

        // Both sides are upper-cased, so names that differ only in letter case count as
        // duplicates.
        if(await _db.CartTypes.AnyAsync(c => c.Name.ToUpper() == data.Name.ToUpper()).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A cart type already exists with the same name.");
        }

        var cartType = new CartType {
            Name = data.Name,
            Description = data.Description,
            Purpose = data.Purpose
        };
        _db.CartTypes.Add(cartType);
        // This first save gives the cart type its generated Id, which every compartment below
        // needs as its CartTypeId.
        await _db.SaveChangesAsync().ConfigureAwait(false);

        // The row letter advances once per row and the column number restarts at 1, while the
        // sequence runs across the whole grid. For example, 2 rows by 3 columns gives A1, A2, A3,
        // B1, B2 and B3 with sequence 1 to 6.
        char rowLetter = 'A';
        int sequence = 1;
        for (int rowCnt = 1; rowCnt < data.Rows + 1; rowCnt++)
        {
            for (int colCnt = 1; colCnt < data.Columns + 1; colCnt++)
            {
                var compartment = new CartCompartment
                {
                    CartTypeId = cartType.Id,
                    CompartmentName = $"{rowLetter}{colCnt}",
                    RowIdx = rowCnt,
                    ColIdx = colCnt,
                    Sequence = sequence
                    };
                _db.CartCompartments.Add(compartment);
                sequence++;
            }
            rowLetter++;
        }
        
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return cartType.Id;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(int cartTypeId)
    {
        var cartType = await _db.CartTypes
            .Include(ct => ct.OrderHeaders)
            .Include(ct => ct.CartCompartments)
            .FirstOrDefaultAsync(c => c.Id == cartTypeId).ConfigureAwait(false);
        if (cartType == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cart type.");
        }

        // Only incomplete orders block deletion; complete orders are detached below.
        if (cartType.OrderHeaders.Any(oh => oh.OrderStatus != LegacyOrderStatus.Complete))
        {
            return Error.Conflict("General.Conflict", "Can't delete cart type because it has orders assigned to it which are not complete.");
        }

        if (cartType.CartCompartments.Any())
        {
            // The ids are made nullable so Contains can be compared with the nullable
            // CartCompartmentId column in the query.
            var compartmentIds = cartType.CartCompartments.Select(cc => cc.Id).OfType<int?>().ToList();
            // This bulk update runs directly in the database and clears both the compartment and
            // the batch of every order sitting in one of this type's compartments.
            await _db.OrderHeaders
                .Where(oh => compartmentIds.Contains(oh.CartCompartmentId))
                .ExecuteUpdateAsync(x => x
                    .SetProperty(oh => oh.CartCompartmentId, (int?)null)
                    .SetProperty(oh => oh.BatchId, (int?)null)
                    ).ConfigureAwait(false);
        }

        // Orders still pointing at this cart type, including complete ones, lose the reference
        // before the type is removed.
        await _db.OrderHeaders
            .Where(oh => oh.CartTypeId == cartTypeId)
            .ExecuteUpdateAsync(x => x
                .SetProperty(oh => oh.CartTypeId, (int?)null)
                ).ConfigureAwait(false);

        _db.CartTypes.Remove(cartType);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }
}
