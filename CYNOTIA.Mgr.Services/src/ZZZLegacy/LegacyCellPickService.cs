/*
 * Manages the link between legacy orders and cell pick groups and turns eligible orders into cell
 * pick batches. Assigning and unassigning only set CellGroupId, and both refuse when any affected
 * order is already on a batch. BatchOrdersAsync filters the requested orders through
 * GetOrdersEligibleForCellGroupAsync, splits them by the group's batch size and calls the new
 * batch service once per chunk.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Cell pick groups of legacy orders. An order is eligible for a group while it is open (not
/// complete, not in error), on no batch, without a cart type, and in no other group; the same rule
/// LegacyNewBatchService.CreateCellPickBatchAsync applies.
/// </summary>
[Obsolete]
public class LegacyCellPickService(ManagerContext db, ILegacyNewBatchService newBatchService) : ILegacyCellPickService
{
    public async Task<ErrorOr<Success>> AssignOrdersToCellGroupAsync(int cellGroupId, IEnumerable<int> orderIds)
    {
        if (!await db.CellPickGroups.AnyAsync(g => g.Id == cellGroupId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find cell group.");
        }

        // Ids with no order are ignored; NotFound is returned only when none of them match.
        List<OrderHeader> orders = await db.OrderHeaders.Where(o => orderIds.Contains(o.Id)).ToListAsync().ConfigureAwait(false);
        if (orders.Count == 0)
        {
            return Error.NotFound("General.NotFound", "Could not find orders.");
        }

        // All or nothing: one order on a batch blocks the whole assignment, and no order changes.
        if (orders.Any(o => o.BatchId != null))
        {
            return Error.Conflict("General.Conflict", "Orders on a batch can't change cell group.");
        }

        orders.ForEach(o => o.CellGroupId = cellGroupId);
        await db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> UnassignOrdersFromCellGroupAsync(IEnumerable<int> orderIds)
    {
        // Orders in no group are left out, so when nothing matches the method still saves and
        // returns Success.
        List<OrderHeader> orders = await db.OrderHeaders.Where(o => orderIds.Contains(o.Id) && o.CellGroupId != null).ToListAsync().ConfigureAwait(false);
        if (orders.Any(o => o.BatchId != null))
        {
            return Error.Conflict("General.Conflict", "Orders on a batch can't change cell group.");
        }

        orders.ForEach(o => o.CellGroupId = null);
        await db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    /// <summary>
    /// Batches the eligible orders in chunks of the group's batch size (all in one batch when the
    /// size is not set) and gives back the ids of the batches made.
    /// </summary>
    public async Task<ErrorOr<IEnumerable<int>>> BatchOrdersAsync(LegacyCellPickBatchOrders data)
    {
        CellPickGroup? group = await db.CellPickGroups.AsNoTracking().FirstOrDefaultAsync(g => g.Id == data.CellGroupId).ConfigureAwait(false);
        if (group == null)
        {
            return Error.NotFound("General.NotFound", "Could not find cell group.");
        }

        List<int> eligible = (await GetOrdersEligibleForCellGroupAsync(group.Id, data.OrderIds).ConfigureAwait(false)).ToList();
        if (eligible.Count == 0)
        {
            return Error.NotFound("General.NotFound", "Could not find orders.");
        }

        var batchIds = new List<int>();
        // Example: 7 eligible orders and a BatchSize of 3 give chunks of 3, 3 and 1, so three
        // batches; a size of 0 or less puts all 7 in one batch.
        foreach (int[] chunk in eligible.Chunk(group.BatchSize > 0 ? group.BatchSize : eligible.Count))
        {
            ErrorOr<int> batch = await newBatchService
                .CreateCellPickBatchAsync(new LegacyCreateCellPickBatchData(group.Id, chunk, data.OrderLockAction))
                .ConfigureAwait(false);
            // The first failing chunk ends the loop; batches created for earlier chunks are not
            // undone here.
            if (batch.IsError)
            {
                return batch.Errors;
            }

            batchIds.Add(batch.Value);
        }

        return batchIds;
    }

    public async Task<IEnumerable<int>> GetOrdersEligibleForCellGroupAsync(int cellGroupId, IEnumerable<int> orderIds)
    {
        var ids = orderIds.ToList();
        // An order already in this group stays eligible, so a group's own orders can be batched.
        List<int> eligible = await db.OrderHeaders
            .Where(o => ids.Contains(o.Id)
                && o.OrderStatus != LegacyOrderStatus.Complete
                && o.OrderStatus != LegacyOrderStatus.Error
                && o.CartTypeId == null
                && (o.CellGroupId == null || o.CellGroupId == cellGroupId)
                && o.BatchId == null)
            .Select(o => o.Id)
            .ToListAsync()
            .ConfigureAwait(false);

        // Keeps the caller's order: for input [7, 4] the result is [7, 4], whatever order the
        // database returns.
        return eligible.OrderBy(ids.IndexOf).ToList();
    }
}
