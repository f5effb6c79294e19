using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Services.Picking;

/// <summary>
/// Which picking processes a cart may run: a cart linked to no process runs any; otherwise only
/// the linked ones. Work without a process is allowed on any cart.
/// </summary>
internal static class CartPickingProcessRules
{
    public static async Task<HashSet<Guid>?> ResolveAllowedProcessIdsAsync(ManagerContext db, int cartId)
    {
        var ids = await db.PickingProcessesToCarts
            .AsNoTracking()
            .Where(pc => pc.CartId == cartId)
            .Select(pc => pc.PickingProcessId)
            .ToListAsync()
            .ConfigureAwait(false);

        return ids.Count == 0 ? null : ids.ToHashSet();
    }

    public static async Task<ErrorOr<Success>> EnsureCartAllowsAsync(ManagerContext db, int cartId, IEnumerable<Guid?> pickingProcessIds)
    {
        var allowed = await ResolveAllowedProcessIdsAsync(db, cartId).ConfigureAwait(false);
        if (allowed is null)
            return Result.Success;

        return pickingProcessIds.All(id => id is null || allowed.Contains(id.Value))
            ? Result.Success
            : Error.Conflict("General.Conflict", "The cart is not assigned to the picking process of this work.");
    }
}
