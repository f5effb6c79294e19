/*
 * Picks the next pick ticket, or batch of tickets, for a picking session in a facility. A single
 * EF Core query over `_db.PickTickets` is narrowed step by step by the flags in
 * `ResolvePickingOrder` and by static predicate helpers on `PickingService`. Its result is ordered
 * and only the first ticket is loaded. If that ticket belongs to a batch, a second query reloads
 * every ticket in the batch and returns them. Otherwise the single ticket is returned.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.DataStructures;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Picking.Enums;
using CYNOTIA.Mgr.Services.Picking.Models;

namespace CYNOTIA.Mgr.Services.Picking;

public partial class PickingService : IPickingService
{
    /// <summary>
    /// Returns an empty sequence when nothing matches, or a validation or not-found error for the
    /// cart-type checks. Otherwise it returns one unbatched ticket or all tickets of one batch. The
    /// caller's `data` object is changed, because the ticket number is normalized in place.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<PickTicket>>> GetOrderForPickingAsync(ResolvePickingOrder data)
    {
        // The scan is normalized before any filter uses it, so the number compared later is the
        // normalized one.
        data.PickTicketNumber = data.PickTicketNumber.NormalizeScan();
        // Used only for the unbatched result.
        List<PickTicket>? pickedOrder = new List<PickTicket>();

        // The navigations that are loaded go out untracked. `AsSplitQuery` avoids one joined row
        // per combination of the many collection includes. The base filter keeps tickets in the
        // requested facility that have a picking process and are either batched or use the Single
        // pick method.
        var pickTicketQuery = _db.PickTickets.AsNoTracking()
            .Include(pt => pt.Batch)
                .ThenInclude(b => b.Cart)
            .Include(pt => pt.PickingProcess)
            .Include(pt => pt.CartType)
                .ThenInclude(ct => ct.CartCompartments)
            .Include(pt => pt.CartCompartment)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(od => od.Picks)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(od => od.PickLocation)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(od => od.CurrentCart)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(od => od.ItemMaster)
                    .ThenInclude(im => im.ItemAliases)
            .Include(pt => pt.PickTicketLines)
                .ThenInclude(od => od.ItemMaster)
                    .ThenInclude(im => im.ItemMetadataList)
            .AsSplitQuery()
            .Where(pt => (pt.FacilityId != null && pt.FacilityId == data.FacilityId) && pt.PickingProcessId != null && (pt.BatchId != null || pt.PickingProcess.PickMethod == PickMethod.Single))
            .Where(PickingService.OrderProcessAccessPredicate(data.UserGroupId))
            .Where(PickingService.AssemblyAppInclusionPredicate(data.EnableAssemblyApp));

        // A refresh of the picked order skips the session, allocation and zone filters, and also
        // the open-work filter further down.
        if (!data.RefreshPickedOrder)
        {
            pickTicketQuery = pickTicketQuery.Where(PickingService.SessionModePredicate(data.SessionMode));
            pickTicketQuery = pickTicketQuery.Where(PickingService.AllLinesAllocatedPredicate());
            // Only new work needs the whole batch allocated; assigned orders need only their own
            // lines allocated.
            if (!data.GetAssignedOrders)
            {
                pickTicketQuery = pickTicketQuery.Where(PickingService.BatchFullyAllocatedPredicate());
            }

            // Zone access: filter to order lines where location zone is in given list, or line has no location and Unknown zone is in list
            if (data.ZoneIds.Count > 0)
            {
                // The unknown location id is fetched only when zones are given, because only the
                // zone predicate needs it.
                var unknownLocationId = await _locationService.GetUnknownLocationIdAsync().ConfigureAwait(false);
                pickTicketQuery = pickTicketQuery.Where(PickingService.ZoneAccessPredicate(data.ZoneIds, unknownLocationId));
            }
        }

        // Deviceless orders are for all devices, otherwise assemblies are specific to device only
        if (data.DeviceId != null)
        {
            // With a device, a ticket qualifies if any line is for that device or deviceless;
            // without one, only tickets with at least one deviceless line qualify.
            pickTicketQuery = pickTicketQuery
                .Where(pt => pt.PickTicketLines.Any(od => od.DeviceId == data.DeviceId || od.DeviceId == null));
        }
        else
        {
            // Without a device, a ticket needs at least one deviceless line.
            pickTicketQuery = pickTicketQuery
                .Where(pt => pt.PickTicketLines.Any(od => od.DeviceId == null));
        }

        //If not locked to cart then make sure that the order is not cart based and does not have any cart on any item
        if (!data.LockToCart)
        {
            // When not locked to a cart, Compartments tickets and tickets with any line already on
            // a cart are excluded. A ticket with no picking process is excluded as well.
            pickTicketQuery = pickTicketQuery
                .Where(pt => pt.PickingProcess != null &&
                    pt.PickingProcess.PickMethod != PickMethod.Compartments
                    && pt.PickTicketLines.All(od => od.CurrentCartId == null));
        }


        // Assigned orders need at least one line that is not Picked or PickedWithShortPicks. When
        // a device is given, that line must also be on that device.
        if (data.GetAssignedOrders)
        {
            if (data.DeviceId != null)
            {
                pickTicketQuery = pickTicketQuery
                    .Where(pt => pt.PickTicketLines.Any(ptl => !(ptl.PickStatus == PickStatus.Picked || ptl.PickStatus == PickStatus.PickedWithShortPicks)
                        && ptl.DeviceId == data.DeviceId));
            }
            else
            {
                pickTicketQuery = pickTicketQuery
                    .Where(pt => pt.PickTicketLines.Any(ptl => !(ptl.PickStatus == PickStatus.Picked || ptl.PickStatus == PickStatus.PickedWithShortPicks)));
            }

            if (data.LockToCart)
            {
                // Locked to a cart, a ticket is dropped if any line was started or finished but is
                // not on a cart.
                pickTicketQuery = pickTicketQuery
                    .Where(pt => !pt.PickTicketLines.Any(ptl => (ptl.PickStatus == PickStatus.PartiallyPicked || ptl.PickStatus == PickStatus.PickedWithShortPicks || ptl.PickStatus == PickStatus.Picked)
                        && ptl.CurrentCartId == null));
            }

            // The current batch or ticket is excluded so a different assignment is found. A batch
            // id takes precedence over a ticket id.
            if (data.BatchId != null)
            {
                var currentBatchId = data.BatchId.Value;
                pickTicketQuery = pickTicketQuery.Where(pt => pt.BatchId != currentBatchId);
            }
            else if (data.PickTicketId != null)
            {
                var pickTicketId = data.PickTicketId.Value;
                pickTicketQuery = pickTicketQuery.Where(pt => pt.Id != pickTicketId);
            }
        }
        else if (!data.RefreshPickedOrder)
        {
            // New work must not be completed; an unbatched ticket needs any open line, while a
            // batched ticket needs an available batch and every line still open.
            pickTicketQuery = pickTicketQuery
                .Where(pt => (pt.Status != PickTicketStatus.Complete) &&
                    ((pt.BatchId == null && pt.PickTicketLines.Any(ptl => !(ptl.PickStatus == PickStatus.Picked || ptl.PickStatus == PickStatus.PickedWithShortPicks || ptl.PickStatus == PickStatus.Skipped)))
                    || (pt.BatchId != null && pt.Batch != null && pt.Batch.Status == PickTicketBatchStatus.Available
                        && pt.PickTicketLines.All(ptl => !(ptl.PickStatus == PickStatus.Picked || ptl.PickStatus == PickStatus.PickedWithShortPicks || ptl.PickStatus == PickStatus.Skipped)))));
        }

        // A lookup by a given ticket applies only to new work. An id wins over a number, and
        // upper-casing both sides makes the number match case-insensitive.
        if (!data.GetAssignedOrders)
        {
            if (data.PickTicketId != null)
            {
                pickTicketQuery = pickTicketQuery.Where(pt => pt.Id == data.PickTicketId);
            }
            else if (!string.IsNullOrEmpty(data.PickTicketNumber))
            {
                pickTicketQuery = pickTicketQuery.Where(pt => pt.PickTicketNumber.ToUpper() == data.PickTicketNumber.ToUpper());
            }
        }

        //Locked to cart: apply cart type filters (cart-type-enabled device can serve multiple similar cart types).
        if (data.LockToCart)
        {
            // This error is returned before any query runs.
            if (data.AssignByCartType && data.CartId == null)
                return Error.Validation("General.Validation", "A cart is required to assign by cart type.");

            var cartTypeIds = (await ResolveCartTypeIdsAsync(data.CartId).ConfigureAwait(false)).ToList();
            // With auto-assign and a cart, non-Compartments tickets pass, and Compartments tickets
            // must match one of the cart's types. Otherwise, tickets with no cart type always
            // pass. The `?? 0` only gives `Contains` a non-null value.
            if (data.ApplyAutoAssignFilters && data.CartId != null)
                pickTicketQuery = pickTicketQuery.Where(pt => pt.PickingProcess.PickMethod != PickMethod.Compartments ||
                    (pt.CartTypeId != null && cartTypeIds.Contains(pt.CartTypeId ?? 0)));
            else if (cartTypeIds.Any())
                pickTicketQuery = pickTicketQuery.Where(pt => pt.CartTypeId == null ||
                    (pt.CartTypeId != null && cartTypeIds.Contains(pt.CartTypeId ?? 0)));
            else if (data.AssignByCartType)
                return Error.NotFound("General.NotFound", "No cart types found for cart.");
        }

        // A null list of process ids means the cart puts no limit on picking processes.
        if (data.ApplyAutoAssignFilters && data.CartId != null)
        {
            var allowedProcessIds = await ResolveCartPickingProcessIdsAsync(data.CartId).ConfigureAwait(false);
            if (allowedProcessIds != null)
            {
                pickTicketQuery = pickTicketQuery.Where(PickingService.PickTicketAllowedOnCartPredicate(allowedProcessIds));
            }
        }

        //Order by: when getting assigned orders, order by last picked line first (show order we last picked on, then batch); else by pick method when assigning by cart type in batch sessions, otherwise batched orders first
        IOrderedQueryable<PickTicket> withOrder;
        if (data.GetAssignedOrders)
        {
            // False sorts before true, so tickets with no start or completion time go last. The
            // rest run from the most recent activity down, then batched before unbatched. For
            // example, last activity at 10:05 for A, 09:00 for B and none for C gives the order A,
            // B, C.
            withOrder = pickTicketQuery
                .OrderBy(pt => pt.PickTicketLines.Max(ptl => (DateTime?)(ptl.PickingCompletedUtc ?? ptl.PickingStartedUtc)) == null)
                .ThenByDescending(pt => pt.PickTicketLines.Max(ptl => (DateTime?)(ptl.PickingCompletedUtc ?? ptl.PickingStartedUtc)))
                .ThenBy(pt => pt.BatchId == null);
        }
        else
        {
            // When assigning by cart type in a batch session, Compartments tickets (0) come before
            // Bulk (1) and all others (2). Otherwise batched tickets come first.
            withOrder = (data.AssignByCartType && (data.SessionMode == PickSessionMode.Batch || data.SessionMode == PickSessionMode.Both))
                ? pickTicketQuery.OrderBy(pt => pt.PickingProcess.PickMethod == PickMethod.Compartments ? 0 : (pt.PickingProcess.PickMethod == PickMethod.Bulk ? 1 : 2))
                : pickTicketQuery.OrderBy(pt => pt.BatchId == null);
        }
        // The tie-breakers use the batch's sequence for batched tickets and the ticket's own
        // sequence otherwise. A sequence of 0 is sorted after every other value, so sequences 0,
        // 2, 1 come out as 1, 2, 0. Creation times come last.
        var orderedQuery = withOrder
            .ThenBy(pt => (pt.BatchId != null ? pt.Batch.Sequence : pt.Sequence) == 0)
            .ThenBy(pt => (pt.BatchId != null ? pt.Batch.Sequence : pt.Sequence))
            .ThenBy(pt => pt.Batch.CreatedDateTime)
            .ThenBy(pt => pt.CreatedDateTime)
            .AsSplitQuery();

        // Only the top ticket is loaded; it decides whether a batch is returned.
        var pickTicket = await orderedQuery.FirstOrDefaultAsync().ConfigureAwait(false);

        if (pickTicket == null)
        {
            // No match is an empty result, not an error.
            return Array.Empty<PickTicket>();
        }

        var batchId = pickTicket.BatchId;

        // An unbatched ticket is returned on its own.
        if (batchId == null)
        {
            pickedOrder.Add(pickTicket);
            return pickedOrder;
        }

        //If order is part of batch, fetch all batch facet of that order
        PickTicket[] batchPickTickets = await _db.PickTickets.AsNoTracking()
            .Include(pt => pt.Batch)
                .ThenInclude(b => b.Cart)
            .Include(pt => pt.PickingProcess)
            .Include(pt => pt.CartType)
                .ThenInclude(ct => ct.CartCompartments)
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
            .Where(o => o.BatchId == pickTicket.BatchId)
            .OrderBy(o => o.CreatedDateTime)
            .AsSplitQuery()
            .ToArrayAsync().ConfigureAwait(false);

        // The batch was reloaded by `BatchId` alone, so none of the earlier device, zone, status
        // or cart filters apply. It therefore holds every ticket in the batch, ordered by creation
        // time.
        return batchPickTickets;
    }
}
