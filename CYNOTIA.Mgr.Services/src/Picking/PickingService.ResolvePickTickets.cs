/*
 * Finds the pick tickets to resolve into a batch and runs the checks that come before assigning
 * them to a device or cart. ResolveBatchForPickTicketsAsync builds one eager-loading, no-tracking
 * query. It narrows that query by facility, assembly-app, session-mode and allocation predicates,
 * then by user-group access, cart type and batch, and runs it as a split query. The device checks
 * query lines by batch or line id and return a shared conflict error. The cart checks combine
 * picking-process rules with the cart-type ids from ResolveCartTypeIdsAsync, which the ticket
 * query also uses.
 */
using Microsoft.EntityFrameworkCore;
using ErrorOr;
using LinqKit;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
/// <summary>
/// Forwards to DiscardPickAsync, whose parameter order puts userId before splitPartialPicks, the
/// reverse of this method's signature.
/// </summary>
public async Task<ErrorOr<Success>> PickExceptionSplitLinesToNewPickTicketAsync(List<PickExceptionLine> pickExceptionLines, bool splitPartialPicks, int userId)
{
    return await DiscardPickAsync(pickExceptionLines, userId, splitPartialPicks).ConfigureAwait(false);
}

    /// <summary>
    /// When refresh is true, both the user-group access filter and the available-batch filter are
    /// skipped. A batchId takes precedence over batchName, and if neither is given there is no
    /// batch filter.
    /// </summary>
    private async Task<IEnumerable<PickTicket>> ResolveBatchForPickTicketsAsync(
    Guid facilityId,
    int? userGroupId,
    PickSessionMode sessionMode,
    bool enableAssemblyApp,
    int? cartId = null,
    Guid? batchId = null,
    string batchName = "",
    bool refresh = false)
{
    var batchQuery = _db.PickTickets
        .AsNoTracking()
        .Include(pt => pt.Batch)
        .Include(b => b.Batch.Cart)
        .Include(pt => pt.PickingProcess)
        .Include(pt => pt.CartType)
        .Include(pt => pt.CartType.CartCompartments)
        .Include(pt => pt.CartCompartment)
        .Include(pt => pt.PickTicketLines)
        .ThenInclude(ptl => ptl.Picks)
        .Include(pt => pt.PickTicketLines)
        .ThenInclude(ptl => ptl.PickLocation)
        .Include(pt => pt.PickTicketLines)
        .ThenInclude(ptl => ptl.CurrentCart)
        .Include(pt => pt.PickTicketLines)
        .ThenInclude(ptl => ptl.ItemMaster)
        .ThenInclude(im => im.ItemAliases)
        .Include(pt => pt.PickTicketLines)
        .ThenInclude(ptl => ptl.ItemMaster)
        .ThenInclude(im => im.ItemMetadataList)
        .Where(pt => pt.FacilityId != null && pt.FacilityId == facilityId)
        .Where(AssemblyAppInclusionPredicate(enableAssemblyApp))
        .Where(SessionModePredicate(sessionMode))
        .Where(AllLinesAllocatedPredicate());
    
    // Access by order process is enforced only on a normal resolve; a refresh reloads tickets
    // whatever the user group.
    if (refresh == false)
    {
        batchQuery = batchQuery.Where(OrderProcessAccessPredicate(userGroupId));
    }

    // Cart refined by cart type compatibility (contains-based)
    IEnumerable<int> cartTypeIds = await ResolveCartTypeIdsAsync(cartId).ConfigureAwait(false);
    // The list is empty when no cart is given or the cart has no types, and then no cart-type
    // filter applies. For example, with cart types [3, 5], a compartment ticket of type 5 passes,
    // one of type 7 or null is dropped, and a non-compartment ticket passes whatever its type.
    if (cartTypeIds.Any())
    {
        batchQuery = batchQuery
            .Where(pt => pt.PickingProcess.PickMethod != PickMethod.Compartments
                         || (pt.CartTypeId != null && cartTypeIds.Contains(pt.CartTypeId ?? 0)))
            .OrderByDescending(pt => pt.CartTypeId);
    }
    
    // Filter on batch by ID or name
    if (batchId != null)
    {
        // Once batchId is set, batchName is ignored even if it is non-empty.
        batchQuery = batchQuery.Where(o => o.BatchId == batchId);
    }
    else if (!string.IsNullOrEmpty(batchName))
    {
        // Both sides are upper-cased, so "batch-a" matches "BATCH-A".
        batchQuery = batchQuery.Where(pt => pt.Batch.Name.ToUpper() == batchName.ToUpper());
    }
    
    // Refine resolution parameters to available, unresolved batches
    if (refresh == false)
    {
        // Only tickets in available batches with a process, not complete, and with no line
        // already picked, shorted or skipped, are offered.
        batchQuery = batchQuery.Where(pt => pt.Batch != null
                                            && pt.Batch.Status == PickTicketBatchStatus.Available
                                            && pt.PickingProcessId != null
                                            && pt.Status != PickTicketStatus.Complete
                                            && pt.PickTicketLines.All(ptl =>
                                                ptl.PickStatus != PickStatus.Picked
                                                && ptl.PickStatus != PickStatus.PickedWithShortPicks
                                                && ptl.PickStatus != PickStatus.Skipped
                                            ));
    }
    
    // Mark AsSplitQuery to avoid cartesian explosion of rows
    var pickTickets = await batchQuery.AsSplitQuery().ToArrayAsync().ConfigureAwait(false);
    
    // The result is materialised as an array, so callers can enumerate it more than once without
    // re-running the query.
    return pickTickets;
}

/// <summary>
/// Shared by the batch and line checks; only the noun in the message differs.
/// </summary>
private static ErrorOr.Error NotAssignedToDeviceError(string noun) =>
    Error.Conflict("General.Conflict", $"This {noun} is no longer assigned to your device.");

private async Task<ErrorOr<Success>> EnsureBatchAssignedToDeviceAsync(Guid batchId, int deviceId)
{
    // A single line in the batch held by another device fails the whole batch, and a batch with no
    // lines passes.
    var notOwnedByDevice = await _db.PickTicketLines
        .AnyAsync(ptl => ptl.PickTicket.BatchId == batchId
                         && ptl.DeviceId != deviceId)
        .ConfigureAwait(false);

    return notOwnedByDevice ? NotAssignedToDeviceError("batch") : Result.Success;
}

private async Task<ErrorOr<Success>> EnsureLineAssignedToDeviceAsync(Guid lineId, int deviceId)
{
    // An unknown line id matches nothing and therefore passes.
    var notOwnedByDevice = await _db.PickTicketLines
        .AnyAsync(ptl => ptl.Id == lineId
                         && ptl.DeviceId != deviceId)
        .ConfigureAwait(false);

    return notOwnedByDevice ? NotAssignedToDeviceError("pick ticket line") : Result.Success;
}

private async Task<ErrorOr<Success>> EnsureLinesAssignedToDeviceAsync(IEnumerable<Guid> lineIds, int deviceId)
{
    // Runs one query per line and stops at the first failure; an empty list succeeds.
    foreach (var lineId in lineIds)
    {
        var result = await EnsureLineAssignedToDeviceAsync(lineId, deviceId).ConfigureAwait(false);
        if (result.IsError) return result;
    }
    return Result.Success;
}

private static int ResolveBatchPickMethod(IEnumerable<PickTicket> pickTickets)
{
    // Tickets without a picking process map to None and are dropped before choosing.
    var methods = pickTickets
        .Select(pt => pt.PickingProcess?.PickMethod ?? PickMethod.None)
        .Where(m => m != PickMethod.None)
        .ToList();

    // Single or Compartments wins over other methods even when it is not first, e.g. [Bulk,
    // Single] gives Single. Otherwise the first known method is used, and an empty list gives None
    // cast to int.
    var primary = methods.FirstOrDefault(m => m is PickMethod.Single or PickMethod.Compartments);

    return primary == PickMethod.None ? (int)methods.FirstOrDefault() : (int)primary;
}

/// <summary>
/// Validates cart ↔ pick ticket routing for auto-assign. When <paramref name="cartId"/> is null,
/// no validation occurs.
/// </summary>
private async Task<ErrorOr<Success>> ValidateCartPickingProcessAsync(int? cartId, IEnumerable<PickTicket> pickTickets)
{
    if (cartId is not int id) return Result.Success;
    // Each ticket's PickingProcessId is passed through, nulls included, and the outcome is left to
    // CartPickingProcessRules.
    return await CartPickingProcessRules
        .EnsureCartAllowsAsync(_db, id, pickTickets.Select(pt => pt.PickingProcessId))
        .ConfigureAwait(false);
}

/// <summary>
/// The checks run in a fixed order: cart process rules first, then compartment rules. With
/// compartment tickets and lockToCart false, it fails even without a cart. With lockToCart true and
/// no cart, it succeeds without comparing cart types.
/// </summary>
private async Task<ErrorOr<Success>> ValidateAutoAssignEligibilityAsync(
    IEnumerable<PickTicket> pickTickets,
    bool lockToCart,
    int? cartId)
{
    // Cart may only run processes allowed on it.
    var cartProcessResult = await ValidateCartPickingProcessAsync(cartId, pickTickets).ConfigureAwait(false);
    if (cartProcessResult.IsError)
        return cartProcessResult.Errors;

    var compartmentTickets = pickTickets
        .Where(pt => pt.PickingProcess?.PickMethod == PickMethod.Compartments)
        .ToArray();
    if (compartmentTickets.Length == 0)
        return Result.Success;

    if (!lockToCart)
        return Error.Validation("General.Validation", "Compartment pick tickets cannot be assigned when LockToCart is off.");

    if (cartId is null)
        return Result.Success;

    // If the cart has no types the set is empty, so every compartment ticket fails the check
    // below.
    var allowedCartTypeIds = (await ResolveCartTypeIdsAsync(cartId).ConfigureAwait(false)).ToHashSet();
    foreach (var pickTicket in compartmentTickets)
    {
        // A compartment ticket with a null CartTypeId is rejected even when the cart has types.
        if (pickTicket.CartTypeId is not int cartTypeId || !allowedCartTypeIds.Contains(cartTypeId))
            return Error.Validation("General.Validation", "Compartment pick ticket cart type does not match the supplied cart.");
    }

    return Result.Success;
}

private async Task<HashSet<Guid>?> ResolveCartPickingProcessIdsAsync(int? cartId)
{
    // A null result stands for no cart; PickTicketAllowedOnCartPredicate then allows every ticket.
    if (cartId is not int id) return null;
    return await CartPickingProcessRules.ResolveAllowedProcessIdsAsync(_db, id).ConfigureAwait(false);
}

private static System.Linq.Expressions.Expression<Func<PickTicket, bool>> PickTicketAllowedOnCartPredicate(HashSet<Guid>? cartPickingProcessIds)
{
    // cart-specific multi-process resolution; a cart linked to no process (null) runs any.
    if (cartPickingProcessIds is null) return pt => true;
    var allowed = cartPickingProcessIds.ToList();
    // Tickets without a picking process are allowed on any cart.
    return pt => pt.PickingProcessId == null || allowed.Contains(pt.PickingProcessId.Value);
}

/// <summary>
/// A cart with no linked processes accepts every process; otherwise it must list this one.
/// </summary>
private static System.Linq.Expressions.Expression<Func<Cart, bool>> CartAllowsPickingProcessPredicate(Guid pickingProcessId) =>
    c => !c.PickingProcesses.Any() || c.PickingProcesses.Any(pc => pc.PickingProcessId == pickingProcessId);

/// <summary>
/// Every order type other than WorkOrder maps to SalesOrder.
/// </summary>
private static PickTicketSourceType MapSourceType(OrderType orderType) => orderType switch
{
    OrderType.WorkOrder => PickTicketSourceType.WorkOrder,
    _ => PickTicketSourceType.SalesOrder
};

private static PickTicketSourceType? ResolveBatchSourceType(IEnumerable<OrderType> orderTypes)
{
    var distinct = orderTypes.Select(MapSourceType).Distinct().ToList();
    // For example, [WorkOrder, WorkOrder] gives WorkOrder, [WorkOrder, SalesOrder] gives null for
    // a mixed batch, and an empty input gives null.
    return distinct.Count == 1 ? distinct[0] : null;
}

private async Task<IEnumerable<int>> ResolveCartTypeIdsAsync(int? cartId)
{
    // No cart means no cart-type restriction for callers.
    if (cartId == null) return [];

    var cart = await _db.Carts
        .AsNoTracking()
        .Include(c => c.CartTypes)
        .FirstOrDefaultAsync(c => c.Id == cartId)
        .ConfigureAwait(false);

    // A missing cart and a cart with no types both give an empty list, which callers treat the
    // same way.
    if (cart is not null && cart.CartTypes.Any())
        return cart.CartTypes.Select(ct => ct.Id).ToList();

    return [];
}
}
