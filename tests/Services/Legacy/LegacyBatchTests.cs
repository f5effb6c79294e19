/*
 * Tests legacy pack-one, cell pick and cart batching on a LegacyHost with its default host-defined
 * allocation. One test imports six one-line orders and passes them through the three batch kinds
 * in turn. Each call gets a lock callback that appends order ids to one list, so the end of the
 * test can check that every order was reported. The second test checks the error paths: unknown
 * cart types, groups, orders and batches, and orders that are already batched.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>J52 legacy batches and cell pick on the SQLite stand-in (allocation: the host-defined
/// strategy). ILegacyBatchService.GetBatchBuildRowsAsync reads a SQL view and needs SQL Server;
/// ILegacyNewBatchService.GetOpenBatchCompartmentsAsync filters on CartType.Cols/Rows, which the model
/// ignores, so it translates on no provider.</summary>
public class LegacyBatchTests
{
    [Fact]
    public async Task Orders_are_batched_for_pack_one_cell_pick_and_cart()
    {
        using var host = new LegacyHost();
        host.Items("A");
        int[] ids = await host.OrdersAsync("A", "O1", "O2", "O3", "O4", "O5", "O6");
        // Collects the ids each batching call passes to its lock callback, across all three kinds
        // of batch.
        var locked = new List<int>();

        // Compartments are added with sequence 2 before sequence 1. The assertion on compartment
        // "A" therefore shows assignment follows Sequence, not insertion order.
        var cartType = new CartType { Name = "C2" };
        cartType.CartCompartments.Add(new CartCompartment { CompartmentName = "B", Sequence = 2 });
        cartType.CartCompartments.Add(new CartCompartment { CompartmentName = "A", Sequence = 1 });
        var group = new CellPickGroup { Name = "G", BatchSize = 1 };
        host.Db.AddRange(cartType, group);
        host.Db.SaveChanges();

        // ids[1] is listed first and receives compartment A, the one with sequence 1. The batch
        // name pads its id to three digits, so id 7 gives "PACKONE007".
        int packOne = (await host.Get<ILegacyNewBatchService>().CreatePackOneBatchAsync(new LegacyCreatePackOneBatchData(cartType.Id, [ids[1], ids[0]], locked.AddRange))).Value;
        var packed = host.Db.OrderHeaders.AsNoTracking().Include(o => o.CartCompartment).Where(o => o.BatchId == packOne).ToList();
        Assert.Equal("A", packed.Single(o => o.Id == ids[1]).CartCompartment!.CompartmentName);
        Assert.Equal($"PACKONE{packOne:000}", host.Db.Batches.AsNoTracking().Single(b => b.Id == packOne).Name);

        var cells = host.Get<ILegacyCellPickService>();
        // ids[0] is already in the pack-one batch, so only ids[2] and ids[3] come back as
        // eligible.
        Assert.Equal([ids[2], ids[3]], await cells.GetOrdersEligibleForCellGroupAsync(group.Id, [ids[0], ids[2], ids[3]]));
        // The group's BatchSize of 1 splits the two orders into two cell pick batches.
        var cellBatches = (await cells.BatchOrdersAsync(new LegacyCellPickBatchOrders(group.Id, [ids[2], ids[3]], locked.AddRange))).Value.ToList();
        Assert.Equal(2, cellBatches.Count);
        Assert.All(cellBatches, b => Assert.Equal(BatchType.CellPick, host.Db.Batches.AsNoTracking().Single(x => x.Id == b).BatchType));

        // ids[0] is already batched, so the cart batch receives only ids[4] and ids[5].
        int cart = await host.Get<ILegacyBatchService>().AssignToBatchAsync([ids[4], ids[5], ids[0]], null, locked.AddRange);
        Assert.Equal([ids[4], ids[5]], host.Db.OrderHeaders.AsNoTracking().Where(o => o.BatchId == cart).OrderBy(o => o.Id).Select(o => o.Id));
        // Every one of the six orders was reported to a lock callback by one of the three batching
        // calls.
        Assert.Equal(ids.Length, locked.Distinct().Count());
    }

    [Fact]
    public async Task Batch_rules()
    {
        using var host = new LegacyHost();
        host.Items("A");
        int[] ids = await host.OrdersAsync("A", "O1");
        var batches = host.Get<ILegacyNewBatchService>();
        var cells = host.Get<ILegacyCellPickService>();

        Assert.Equal(ErrorType.NotFound, (await batches.CreatePackOneBatchAsync(new(99, ids, _ => { }))).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await cells.AssignOrdersToCellGroupAsync(99, ids)).FirstError.Type);
        // Order 999 does not exist, and the call returns 0 instead of an error.
        Assert.Equal(0, await host.Get<ILegacyBatchService>().AssignToBatchAsync([999], null, _ => { }));
        Assert.False(await host.Get<ILegacyBatchService>().AddOrdersToBatchAsync(ids, 999, false));

        var batch = await host.Get<ILegacyBatchService>().CreateNewBatchAsync();
        Assert.True(await host.Get<ILegacyBatchService>().AddOrdersToBatchAsync(ids, batch.Id, false));
        var group = new CellPickGroup { Name = "G" };
        host.Db.Add(group);
        host.Db.SaveChanges();
        // The order now belongs to a batch, and assigning it to a cell group is refused with
        // Conflict.
        Assert.Equal(ErrorType.Conflict, (await cells.AssignOrdersToCellGroupAsync(group.Id, ids)).FirstError.Type);
        // After the refused assignment, batching the same orders for the group reports NotFound.
        Assert.Equal(ErrorType.NotFound, (await cells.BatchOrdersAsync(new(group.Id, ids, _ => { }))).FirstError.Type);
    }
}
