/*
 * Turns one scanned string into the packing work shown on a device. It tries each kind of code in
 * turn (cart compartment, cart, batch, consolidation number, order number) and stops at the first
 * that yields consolidation or pick-ticket ids. It then widens the ids to their batch when exactly
 * one batch matches and drops on-hold consolidations. If the user group enables it, it converts
 * the batch to Pack One and claims the lines for the device. Finally it loads the full entity
 * graphs and builds either Pack One rows or cart-sorted consolidation and pick-ticket rows.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Packing.Models;

namespace CYNOTIA.Mgr.Services.Packing;

public partial class PackingService : IPackingService
{
    /// <summary>
    /// Returns an error for blank input, an unknown user or device, a user without a group, an
    /// unmatched scan, an empty cart, batch or order, a fully on-hold set or a failed conversion;
    /// otherwise returns a populated response.
    /// </summary>
    public async Task<ErrorOr<PackingItemsResponse>> GetPackingItemsAsync(
        string data, int deviceId, int userId, Guid? scopeBatchId)
    {
        // Whitespace-only input is rejected here, so the later Trim always leaves at least one
        // character to match on.
        if (string.IsNullOrWhiteSpace(data))
        {
            return Error.Validation("General.Validation", "Scanned data can't be blank.");
        }

        User? user = await _userService.GetUserByIdAsync(userId).ConfigureAwait(false);
        if (user is null)
        {
            return Error.NotFound("General.NotFound", "Could not find user.");
        }

        // The group is required because its Pack One settings later decide whether the batch may
        // be converted.
        if (user.UserGroup is null)
        {
            return Error.Conflict("General.Conflict", "User not assigned to a user group.");
        }

        // The device is loaded with its print station, which is copied into the response as the
        // station id and name.
        Device? device = await _db.Devices.AsNoTracking()
            .Include(d => d.PrintStation)
            .Include(d => d.Location)
            .FirstOrDefaultAsync(d => d.Id == deviceId)
            .ConfigureAwait(false);

        if (device is null)
        {
            return Error.NotFound("General.NotFound", "Device not found.");
        }

        // Every lookup below compares upper-cased values on both sides, so matching ignores case
        // as well as surrounding whitespace.
        string scanData = data.Trim();
        Guid? lookupBatchId = null;
        // Starts as an empty string rather than null, so the response's BatchNumber stays empty
        // whenever no batch gets resolved.
        string? lookupBatchName = string.Empty;
        List<Guid> consolidationIds = [];
        List<Guid> pickTicketIds = [];

        // Cart compartment - only resolved within a scoped batch.
        List<int> matchingCompartmentIds = await _db.CartCompartments.AsNoTracking()
            .Where(cc => cc.CompartmentName != null && cc.CompartmentName.ToUpper() == scanData.ToUpper())
            .Select(cc => cc.Id)
            .ToListAsync().ConfigureAwait(false);
        // This flag is only used as an error hint at the end, so a string that is both a
        // compartment name and a cart label still resolves as a cart.
        bool compartmentWithoutBatch = matchingCompartmentIds.Count > 0
                                       && scopeBatchId is null;

        if (matchingCompartmentIds.Count > 0 && scopeBatchId is not null)
        {
            // Tickets are split by consolidation: for example, tickets T1 and T2 in fulfillable
            // consolidation C1 plus an unconsolidated T3 give consolidationIds [C1] and
            // pickTicketIds [T3]. A ticket in a non-fulfillable consolidation lands in neither
            // list.
            var atCompartment = await _db.PickTickets.AsNoTracking()
                .Where(pt =>
                    pt.CartCompartmentId != null
                    && matchingCompartmentIds.Contains(pt.CartCompartmentId.Value)
                    && pt.BatchId == scopeBatchId)
                .Select(pt => new
                {
                    pt.Id,
                    pt.PickTicketConsolidationId,
                    IsFulfillable = pt.PickTicketConsolidationId != null
                                    && pt.PickTicketConsolidation.Type == PickTicketConsolidationType.Fulfillable
                })
                .ToListAsync().ConfigureAwait(false);

            consolidationIds = atCompartment
                .Where(pt => pt.IsFulfillable)
                .Select(pt => pt.PickTicketConsolidationId!.Value)
                .Distinct()
                .ToList();

            pickTicketIds = atCompartment
                .Where(pt => pt.PickTicketConsolidationId is null)
                .Select(pt => pt.Id)
                .Distinct()
                .ToList();
        }

        // Cart.
        if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
        {
            // Only the first cart with a matching label is used; its current consolidation lines
            // are filtered to fulfillable ones before their ids are taken.
            var cart = await _db.Carts.AsNoTracking()
                .Where(c => c.Label.ToUpper() == scanData.ToUpper())
                .Select(c => new
                {
                    Label = c.Label,
                    ConsolidationIds = c.CurrentCartConsolidationLines.OfType<FulfillableConsolidationLine>()
                        .Select(l => l.ConsolidationId)
                        .Distinct()
                        .ToList(),
                    PickTicketIds = c.CurrentCartPickTicketLines.Select(l => l.PickTicketId)
                        .Distinct()
                        .ToList()
                }).FirstOrDefaultAsync().ConfigureAwait(false);

            // A matching cart with no lines ends the search with an error instead of falling
            // through to the batch, consolidation and order lookups.
            if (cart is not null)
            {
                if (cart.ConsolidationIds.Count != 0 || cart.PickTicketIds.Count != 0)
                {
                    consolidationIds = cart.ConsolidationIds;
                    pickTicketIds = cart.PickTicketIds;
                }
                else
                {
                    return Error.NotFound("General.NotFound", "No consolidations found on cart.");
                }
            }
        }

        // Batch name.
        if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
        {
            // A batch match is the only lookup that sets the batch id and name directly, so later
            // single-batch resolution is skipped for it.
            var batch = await _db.PickTicketBatches.AsNoTracking()
                .Where(b => b.Name.ToUpper() == scanData.ToUpper())
                .Select(b => new
                {
                    b.Id,
                    b.Name,
                    ConsolidationIds = b.PickTickets.Where(pt => pt.PickTicketConsolidationId != null && pt.PickTicketConsolidation.Type == PickTicketConsolidationType.Fulfillable)
                        .Select(pt => pt.PickTicketConsolidationId!.Value)
                        .Distinct()
                        .ToList(),
                    PickTicketIds = b.PickTickets.Where(pt => pt.PickTicketConsolidationId == null)
                        .Select(pt => pt.Id)
                        .Distinct()
                        .ToList()
                }).FirstOrDefaultAsync().ConfigureAwait(false);

            if (batch is not null)
            {
                if (batch.ConsolidationIds.Count != 0 || batch.PickTicketIds.Count != 0)
                {
                    consolidationIds = batch.ConsolidationIds;
                    pickTicketIds = batch.PickTicketIds;
                    lookupBatchId = batch.Id;
                    lookupBatchName = batch.Name;
                }
                else
                {
                    return Error.NotFound("General.NotFound", "No pick tickets or consolidations found in batch.");
                }
            }
        }

        // Consolidation number.
        if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
        {
            // An unmatched consolidation number yields an empty list with no error, so the search
            // simply continues with orders.
            var consolidation = await _db.FulfillableConsolidations.AsNoTracking()
                .Where(c => c.PickTicketConsolidationNumber.ToUpper() == scanData.ToUpper())
                .Select(c => c.Id).ToListAsync().ConfigureAwait(false);

            consolidationIds = consolidation;
        }

        // Order number.
        if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
        {
            // Like the batch lookup, an order's tickets are split into fulfillable consolidation
            // ids and unconsolidated ticket ids, and a matched order with neither returns an
            // error.
            var order = await _db.Orders.AsNoTracking()
                .Where(o => o.OrderNumber.ToUpper() == scanData.ToUpper())
                .Select(o => new
                {
                    ConsolidationIds = o.PickTickets.Where(pt => pt.PickTicketConsolidationId != null && pt.PickTicketConsolidation.Type == PickTicketConsolidationType.Fulfillable)
                        .Select(pt => pt.PickTicketConsolidationId!.Value)
                        .Distinct()
                        .ToList(),
                    PickTicketIds = o.PickTickets.Where(pt => pt.PickTicketConsolidationId == null)
                        .Select(pt => pt.Id)
                        .Distinct()
                        .ToList()
                }).FirstOrDefaultAsync().ConfigureAwait(false);

            if (order is not null)
            {
                if (order.ConsolidationIds.Count != 0 || order.PickTicketIds.Count != 0)
                {
                    consolidationIds = order.ConsolidationIds;
                    pickTicketIds = order.PickTicketIds;
                }
                else
                {
                    return Error.NotFound("General.NotFound", $"No pick tickets or consolidations for order {scanData}.");
                }
            }
        }

        if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
        {
            // The compartment-specific message is only returned when nothing else matched, telling
            // the user that a batch must be loaded first.
            if (compartmentWithoutBatch)
            {
                return Error.Validation(
                    "Packing.CompartmentRequiresBatch",
                    "Compartment scans require a loaded batch - scan a cart label instead.");
            }

            // The message echoes the raw input, not the trimmed value used for matching.
            return Error.NotFound("General.NotFound", $"Could not find compartment, cart, batch, consolidation, or order: {data}.");
        }

        // Resolve the batch the scanned items belong to, when exactly one matches.
        if (lookupBatchId is null)
        {
            // Finds every batch containing any resolved ticket or a ticket of any resolved
            // consolidation. With zero or several matches the ids stay as resolved and no batch is
            // set, which also skips Pack One conversion below.
            var batches = await _db.PickTicketBatches.AsNoTracking()
                .Where(b => b.PickTickets.Any(pt =>
                    (pt.PickTicketConsolidationId != null && consolidationIds.Contains(pt.PickTicketConsolidationId.Value))
                    || pickTicketIds.Contains(pt.Id)))
                .Select(b => new
                {
                    b.Id,
                    b.Name,
                    ConsolidationIds = b.PickTickets.Where(pt => pt.PickTicketConsolidationId != null && pt.PickTicketConsolidation.Type == PickTicketConsolidationType.Fulfillable)
                        .Select(pt => pt.PickTicketConsolidationId!.Value)
                        .Distinct()
                        .ToList(),
                    PickTicketIds = b.PickTickets.Where(pt => pt.PickTicketConsolidationId == null)
                        .Select(pt => pt.Id)
                        .Distinct()
                        .ToList()
                }).ToListAsync().ConfigureAwait(false);

            // With exactly one batch the ids are replaced by all of that batch's fulfillable
            // consolidations and unconsolidated tickets, so scanning one order or cart can load
            // its whole batch.
            if (batches.Count == 1)
            {
                lookupBatchId = batches[0].Id;
                lookupBatchName = batches[0].Name;
                consolidationIds = batches[0].ConsolidationIds;
                pickTicketIds = batches[0].PickTicketIds;
            }
        }

        // Drop consolidations that are on hold.
        if (consolidationIds.Count > 0)
        {
            // This runs after batch widening, so on-hold consolidations pulled in from the batch
            // are removed too.
            List<Guid> onHoldConsolidationIds = await _db.FulfillableConsolidations.AsNoTracking()
                .Where(c => consolidationIds.Contains(c.Id) && c.Status == PickTicketConsolidationStatus.OnHold)
                .Select(c => c.Id).ToListAsync().ConfigureAwait(false);

            if (onHoldConsolidationIds.Count > 0)
            {
                // Except also removes duplicates. An error is raised only when nothing is left;
                // remaining consolidations or pick tickets are still returned.
                consolidationIds = [.. consolidationIds.Except(onHoldConsolidationIds)];

                if (consolidationIds.Count == 0 && pickTicketIds.Count == 0)
                {
                    return Error.Conflict(
                        "Packing.ConsolidationOnHold",
                        "This consolidation is on hold and can't be packed.");
                }
            }
        }

        // Convert the resolved batch to Pack One where the user group allows it.
        bool packOne = user.UserGroup.PackOneSettings?.EnablePackOneApp ?? false;
        bool isPackOneBatch = false;
        // Conversion is attempted only when a single batch was resolved; the user name falls back
        // to "SYSTEM", errors are returned unchanged, and the returned value becomes the Pack One
        // flag.
        if (lookupBatchId is not null)
        {
            var convert = await TryConvertBatchToPackOneConsolidationsAsync(
                lookupBatchId.Value,
                packOne,
                user.UserName ?? "SYSTEM",
                consolidationIds,
                pickTicketIds).ConfigureAwait(false);
            if (convert.IsError)
            {
                return convert.Errors;
            }

            isPackOneBatch = convert.Value;
        }

        // Claim the open lines for this device and release its other active lines.
        if (isPackOneBatch)
        {
            // Packed and PackedWithShortPacks lines are left alone so finished work is not reassigned to this
            // device.
            await _db.FulfillableConsolidationLines
                .Where(l => consolidationIds.Contains(l.ConsolidationId)
                            && l.PackStatus != PackStatus.Packed
                            && l.PackStatus != PackStatus.PackedWithShortPacks)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(l => l.DeviceId, deviceId)
                    .SetProperty(l => l.PackActive, true))
                .ConfigureAwait(false);

            // After claiming, lines of other consolidations still marked active on this device are
            // deactivated, so the device ends up active only on the current set.
            // ExecuteUpdateAsync writes straight to the database without loading entities.
            await _db.FulfillableConsolidationLines
                .Where(l => l.DeviceId == deviceId && l.PackActive
                            && !consolidationIds.Contains(l.ConsolidationId))
                .ExecuteUpdateAsync(x => x.SetProperty(l => l.PackActive, false))
                .ConfigureAwait(false);
            // This release step runs only on the Pack One path, after both line updates.
            await ReleaseDevicePickActiveAsync(deviceId).ConfigureAwait(false);
        }

        // AsSplitQuery makes EF Core load each included collection in its own query, which avoids
        // multiplying rows across the many Lines and PickTickets includes.
        FulfillableConsolidation[] consolidations = await _db.FulfillableConsolidations.AsNoTracking()
            .Include(c => c.Order)
            .Include(c => c.PickTickets)
                .ThenInclude(pt => pt.CartCompartment)
            .Include(c => c.PickTickets)
                .ThenInclude(pt => pt.PickTicketLines)
            .Include(c => c.Lines)
                .ThenInclude(l => l.ItemMaster)
                .ThenInclude(im => im.ItemAliases)
            .Include(c => c.Lines)
                .ThenInclude(l => l.ItemMaster)
                .ThenInclude(im => im.ItemMetadataList)
            .Include(c => c.Lines)
                .ThenInclude(l => l.CurrentCart)
            .Include(c => c.Lines)
                .ThenInclude(l => l.PickTicketLine)
                    .ThenInclude(ptl => ptl.PickTicket)
                    .ThenInclude(pt => pt.PickingProcess)
            .Include(c => c.Lines)
                .ThenInclude(l => l.Device)
                    .ThenInclude(d => d!.PrintStation)
            .Include(c => c.Lines)
                .ThenInclude(l => l.Short)
            .Include(c => c.Lines)
                .ThenInclude(l => (l as FulfillableConsolidationLine)!.Packs)
            .Where(c => consolidationIds.Contains(c.Id))
            .AsSplitQuery()
            .ToArrayAsync()
            .ConfigureAwait(false);

        // Only consolidations whose order is a FulfillableOrder with shipment details and a ship
        // method get an entry; the others are missing from the dictionary.
        var shipMethods = await _db.FulfillableConsolidations.AsNoTracking()
            .Where(c => consolidationIds.Contains(c.Id)
                        && c.Order is FulfillableOrder
                        && ((FulfillableOrder)c.Order).ShipmentDetails != null
                        && ((FulfillableOrder)c.Order).ShipmentDetails!.ShipMethod != null)
            .Select(c => new
            {
                c.Id,
                ((FulfillableOrder)c.Order).ShipmentDetails!.ShipMethod
            })
            .ToDictionaryAsync(c => c.Id, c => c.ShipMethod)
            .ConfigureAwait(false);

        // Printed document-job counts per consolidation, in one query.
        var documentJobCounts = await _db.FulfillableConsolidations.AsNoTracking()
            .Where(c => consolidationIds.Contains(c.Id))
            .Select(c => new
            {
                c.Id,
                PrintJobCount = c.OrderFulfillments.Sum(of =>
                    of.Documents.Sum(d => d.PrintJobs.Count(pj => _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))
                    + of.ShippingPackages.Sum(sp => sp.Documents.Sum(d => d.PrintJobs.Count(pj => _db.PrintMessages.Any(pm => pm.SourcePrintJobId == pj.Id)))))
            })
            .ToDictionaryAsync(c => c.Id, c => c.PrintJobCount)
            .ConfigureAwait(false);

        PickTicket[] pickTickets;
        // With no pick-ticket ids the query is skipped and an empty array is used.
        if (pickTicketIds.Count == 0)
        {
            pickTickets = [];
        }
        else
        {
            // The consolidation-id check here keeps only tickets that are still unconsolidated
            // when loaded.
            pickTickets = await _db.PickTickets.AsNoTracking()
                .Include(pt => pt.Order)
                .Include(pt => pt.PickingProcess)
                .Include(pt => pt.CartCompartment)
                .Include(pt => pt.PickTicketLines)
                    .ThenInclude(ptl => ptl.ItemMaster)
                    .ThenInclude(im => im.ItemAliases)
                .Include(pt => pt.PickTicketLines)
                    .ThenInclude(ptl => ptl.CurrentCart)
                .Include(pt => pt.PickTicketLines)
                .ThenInclude(ptl => ptl.Device)
                .ThenInclude(d => d!.PrintStation)
                .Where(pt => pickTicketIds.Contains(pt.Id) && pt.PickTicketConsolidationId == null)
                .AsSplitQuery()
                .ToArrayAsync()
                .ConfigureAwait(false);
        }

        // This can still happen after ids were resolved, for example if the rows no longer match
        // when the full graphs are loaded.
        if (consolidations.Length == 0 && pickTickets.Length == 0)
        {
            return Error.NotFound("General.NotFound", "No consolidations or pick tickets found.");
        }

        var response = new PackingItemsResponse
        {
            BatchId = lookupBatchId,
            BatchNumber = lookupBatchName,
            IsPackOneBatch = isPackOneBatch,
            PrintStationId = device.PrintStation?.Id,
            PrintStationName = device.PrintStation?.Name,
            PackingConsolidations = [],
            PackOneOrders = [],
            PackingPickTickets = []
        };

        foreach (FulfillableConsolidation consolidation in consolidations)
        {
            // A missing entry leaves shipMethod null for the row builders.
            shipMethods.TryGetValue(consolidation.Id, out string? shipMethod);

            if (isPackOneBatch)
            {
                // The count is the number of print jobs on the fulfillments' documents and their
                // shipping packages' documents that have at least one print message naming them as
                // source; a consolidation without an entry gets 0.
                documentJobCounts.TryGetValue(consolidation.Id, out int jobCount);
                // In Pack One mode consolidations become PackOneOrders rows only, so
                // PackingConsolidations stays empty.
                response.PackOneOrders.AddRange(BuildPackOneOrdersFromConsolidation(consolidation, shipMethod, jobCount));
            }
            else
            {
                response.PackingConsolidations.AddRange(
                    BuildPackingConsolidations(consolidation, shipMethod, deviceId));
            }
        }

        // Pick-ticket rows are built in both modes; only the non-Pack One branch below sorts and
        // renumbers them.
        foreach (PickTicket pt in pickTickets)
        {
            response.PackingPickTickets.AddRange(BuildPackingPickTickets(pt, deviceId));
        }

        // Pack One rows keep whatever RowId their builder set, because only the other branch
        // renumbers rows.
        if (isPackOneBatch)
        {
            // Pack One - sorted by item, quantity ascending
            response.PackOneOrders = response.PackOneOrders
                .OrderBy(p => p.ItemNumber)
                .ThenBy(p => p.PackedQuantity)
                .ToList();
        }
        else
        {
            // Otherwise - cart, compartment; rows re-numbered to match sort
            response.PackingConsolidations = response.PackingConsolidations
                .OrderBy(p => p.CartLabel)
                .ThenBy(p => p.CartCompartment)
                .ToList();

            // Row ids are reassigned as 0..n-1 in sorted order, so they match display position;
            // the pick-ticket list is numbered separately, also from 0.
            for (int i = 0; i < response.PackingConsolidations.Count; i++)
            {
                response.PackingConsolidations[i].RowId = i;
            }

            response.PackingPickTickets = response.PackingPickTickets
                .OrderBy(p => p.CartLabel)
                .ThenBy(p => p.CartCompartment)
                .ToList();

            for (int i = 0; i < response.PackingPickTickets.Count; i++)
            {
                response.PackingPickTickets[i].RowId = i;
            }
        }

        // An empty list counts as single-SKU, so a response with only pick-ticket rows is judged
        // on those rows alone.
        bool isSingleSku = response.PackingConsolidations.Count == 0
                           || response.PackingConsolidations.All(o => o.IsSingleSku);

        bool isSingleSkuPickTicket = response.PackingPickTickets.Count == 0
                                     || response.PackingPickTickets.All(o => o.IsSingleSku);

        bool hasAnyRows = response.PackingConsolidations.Count > 0
                          || response.PackingPickTickets.Count > 0;

        // hasAnyRows stops two empty lists from counting as single-SKU. For example, two
        // single-SKU consolidation rows and no pick tickets give true.
        bool isSmartSingle = hasAnyRows && isSingleSku && isSingleSkuPickTicket;

        // A Pack One batch is always reported as single-SKU, whatever its rows contain.
        response.IsSingleSku = isPackOneBatch || isSmartSingle;

        return response;
    }
}
