/*
 * Exercises the legacy order header service against a fresh LegacyHost per test. Each test seeds
 * items, orders or a batch straight through host.Db, calls the service, and reads back with
 * AsNoTracking so the assertions see saved rows rather than entities still tracked in memory.
 * Callbacks handed to the service (new order ids, split orders, order and batch completions,
 * locked ids) are captured in lists, which lets a test check what the service reports outward as
 * well as what it writes.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>J51 legacy order header service on the SQLite stand-in: host import (unknown items),
/// split, completion and removal from a batch, delete. Nothing here needs SQL Server.</summary>
public class LegacyOrderHeaderTests
{
    /// <summary>
    /// ActivatorUtilities builds the concrete service and fills its constructor from host.Provider,
    /// so the service itself does not have to be registered; the interface return type keeps the
    /// tests on its public surface.
    /// </summary>
    private static ILegacyOrderHeaderService Service(LegacyHost host) =>
        ActivatorUtilities.CreateInstance<LegacyOrderHeaderService>(host.Provider);

    /// <summary>
    /// Each tuple becomes one detail line, in the order given; with no tuples OrderDetails is an
    /// empty list, which the "nolines" case relies on.
    /// </summary>
    private static LegacyImportOrderHeader Order(string number, params (string Item, int Qty)[] lines) => new()
    {
        OrderNumber = number,
        OrderDetails = lines.Select(l => new LegacyImportOrderDetail { ItemNumber = l.Item, Quantity = l.Qty }).ToList(),
    };

    [Fact]
    public async Task Added_order_is_found_with_its_lines_and_an_unknown_item_is_created()
    {
        using var host = new LegacyHost();
        host.Items("A");
        // Receives every id passed to the created callback; the test expects exactly one, the new
        // header's id.
        var created = new List<int>();

        var response = await Service(host).AddOrderAsync(Order("SO-1", ("A", 2), ("NEW", 3)), created.Add);

        Assert.Equal(0, response.ErrorCode);
        // ThenInclude loads ItemMaster so details can be compared by item number, and SingleAsync
        // also proves only one header was written.
        var order = await host.Db.OrderHeaders.AsNoTracking().Include(o => o.OrderDetails).ThenInclude(d => d.ItemMaster).SingleAsync();
        Assert.Equal([order.Id], created);
        Assert.Equal(LegacyOrderStatus.Available, order.OrderStatus);
        Assert.Equal([("A", 1, 2), ("NEW", 2, 3)], order.OrderDetails.OrderBy(d => d.LineNumber).Select(d => (d.ItemMaster.ItemNumber, d.LineNumber, d.Quantity)));
        // Single() also shows the created item wrote no history row of its own, only the
        // OrderCreated entry.
        Assert.Equal(HistoryLogRecordType.OrderCreated, host.Db.HistoryLogs.Single().Type);
    }

    [Fact]
    public async Task Added_order_with_an_unknown_integration_status_is_saved_without_one()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var order = Order("SO-1", ("A", 1));
        // The text matches no known status, yet the add still succeeds with error code 0 and the
        // shipping info is saved with a null status id.
        order.IntegrationStatus = "Unknown status";

        Assert.Equal(0, (await Service(host).AddOrderAsync(order)).ErrorCode);
        Assert.Null(host.Db.ShippingInfos.AsNoTracking().Single().IntegrationStatusId);
    }

    [Theory]
    [InlineData("nolines", 1, "No order lines in order")]
    [InlineData("zero", 1, "One or more invalid detail lines: Zero or Negative Quantity")]
    [InlineData("alias", 1, "Cannot assign/create Item [GHOST]. Alias with this value [GHOST] exists with no Items.")]
    [InlineData("duplicate", 2, "Duplicate - Order:SO-1")]
    public async Task Add_order_rules(string rule, int errorCode, string message)
    {
        using var host = new LegacyHost();
        host.Items("A");
        // An alias row with no items behind it, which the "alias" case names as an item.
        host.Db.ItemAliases.Add(new ItemAlias { Value = "GHOST" });
        host.Db.SaveChanges();
        var service = Service(host);
        // SO-1 is saved first so the duplicate case has a number to collide with, and so the final
        // checks can show that a failed add leaves exactly SO-1 and its one line.
        Assert.Equal(0, (await service.AddOrderAsync(Order("SO-1", ("A", 1)))).ErrorCode);

        // Every case but the duplicate uses a new number, SO-2, so the only reason to fail is the
        // rule under test; the default arm reuses SO-1 and expects error code 2 instead of 1.
        var order = rule switch
        {
            "nolines" => Order("SO-2"),
            "zero" => Order("SO-2", ("A", 0)),
            "alias" => Order("SO-2", ("A", 1), ("GHOST", 1)),
            _ => Order("SO-1", ("A", 1)),
        };
        var response = await service.AddOrderAsync(order);

        Assert.Equal((errorCode, message), (response.ErrorCode, response.Message));
        // In the "alias" case the first line (A, 1) is valid, so finding no SO-2 and no second
        // detail shows the whole order is rejected, not just the bad line.
        Assert.Equal(["SO-1"], host.Db.OrderHeaders.Select(o => o.OrderNumber));
        Assert.Equal(1, host.Db.OrderDetails.Count());
    }

    [Fact]
    public async Task Split_order_moves_unknown_and_short_picked_lines_to_new_orders()
    {
        using var host = new LegacyHost();
        host.Items("A", "B", "C");
        var service = Service(host);
        Assert.Equal(0, (await service.AddOrderAsync(Order("SO-1", ("A", 5), ("B", 2), ("C", 1)))).ErrorCode);
        var order = host.Db.OrderHeaders.Include(o => o.OrderDetails).ThenInclude(d => d.ItemMaster).Single();
        var lines = order.OrderDetails.ToDictionary(d => d.ItemMaster.ItemNumber);
        // Giving B's line the unknown location is what marks it as an unknown line for the first
        // split.
        lines["B"].PickLocationId = await host.Get<ILegacyLocationService>().GetUnknownLocationIdAsync();
        // A is picked 3 of 5, leaving 2 short; C is picked 1 of 1 and so is not short.
        lines["A"].OrderDetailPicks.Add(new OrderDetailPick { Quantity = 3, BatchName = "" });
        lines["C"].OrderDetailPicks.Add(new OrderDetailPick { Quantity = 1, BatchName = "" });
        host.Db.SaveChanges();
        var splits = new List<string>();

        // The first UnknownLines split moves B to SO-1-1. The repeat finds no unknown line left
        // and returns false without raising a callback. The ShortPickedLines split then creates
        // SO-1-2 for A's unpicked 2, and each new order takes the next suffix.
        Assert.True(await service.SplitOrderAsync(order.Id, LegacySplitOrderMethod.UnknownLines, s => splits.Add(s.OrderNumber)));
        Assert.False(await service.SplitOrderAsync(order.Id, LegacySplitOrderMethod.UnknownLines, s => splits.Add(s.OrderNumber)));
        Assert.True(await service.SplitOrderAsync(order.Id, LegacySplitOrderMethod.ShortPickedLines, s => splits.Add(s.OrderNumber)));

        Assert.Equal(["SO-1-1", "SO-1-2"], splits);
        // The projection is materialised before sorting, then ordered by order and item and
        // formatted as "order:item:qty" so the comparison is independent of row order.
        var quantities = host.Db.OrderDetails.AsNoTracking().Select(d => new { d.OrderHeader.OrderNumber, d.ItemMaster.ItemNumber, d.Quantity }).ToList()
            .OrderBy(x => x.OrderNumber).ThenBy(x => x.ItemNumber).Select(x => $"{x.OrderNumber}:{x.ItemNumber}:{x.Quantity}");
        // SO-1 keeps A's picked 3 and the fully picked C; its B line and A's remainder of 2 now
        // sit on the split orders.
        Assert.Equal(["SO-1:A:3", "SO-1:C:1", "SO-1-1:B:2", "SO-1-2:A:2"], quantities);
    }

    [Fact]
    public async Task Completing_orders_and_removing_the_last_one_from_its_batch_closes_the_batch()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var service = Service(host);
        var batch = new Batch { Name = "B1", Notes = "", CreateDateTime = DateTime.UtcNow };
        host.Db.Batches.Add(batch);
        host.Db.SaveChanges();
        var ids = await host.OrdersAsync("A", "SO-1", "SO-2");
        foreach (var o in host.Db.OrderHeaders) o.BatchId = batch.Id;
        host.Db.SaveChanges();
        var orderCompletes = new List<OrderComplete>();
        var batchCompletes = new List<BatchComplete>();
        var locked = new List<int>();

        // SO-1 is completed first, so when SO-2 is removed next no open order is left on B1.
        await service.CompleteOrderAsync(ids[0], "boss", _ => { }, orderCompletes.Add);
        // Removing SO-2 returns true and reports its id as locked (Distinct allows the id to be
        // reported more than once). Because only the completed SO-1 is left on B1, the batch
        // closes and one BatchComplete listing SO-1 is raised.
        Assert.True(await service.RemoveFromBatchAsync(ids[1], "boss", locked.AddRange, batchCompletes.Add));

        Assert.Equal(["SO-1"], orderCompletes.Select(o => o.OrderNumber));
        Assert.Equal([ids[1]], locked.Distinct());
        Assert.Equal("B1", batchCompletes.Single().BatchNumber);
        Assert.Equal(["SO-1"], batchCompletes.Single().Orders.Select(o => o.OrderNumber));
        Assert.Equal(BatchStatus.Closed, host.Db.Batches.AsNoTracking().Single().Status);
        Assert.Null(host.Db.OrderHeaders.AsNoTracking().Single(o => o.Id == ids[1]).BatchId);
    }

    [Fact]
    public async Task Completing_one_order_leaves_its_batch_open_while_another_order_is_open()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var batch = new Batch { Name = "B1", Notes = "", CreateDateTime = DateTime.UtcNow };
        host.Db.Batches.Add(batch);
        host.Db.SaveChanges();
        var ids = await host.OrdersAsync("A", "SO-1", "SO-2");
        foreach (var o in host.Db.OrderHeaders) o.BatchId = batch.Id;
        host.Db.SaveChanges();
        host.Db.ChangeTracker.Clear(); // a new request: nothing of the batch is tracked yet

        // SO-1 is still open on the batch, so completing SO-2 must leave the batch Available.
        await Service(host).CompleteOrderAsync(ids[1], "boss", _ => { }, _ => { });

        Assert.Equal(BatchStatus.Available, host.Db.Batches.AsNoTracking().Single().Status);
    }

    [Fact]
    public async Task Completing_an_order_off_its_batch_reports_success_while_another_order_keeps_the_batch_open()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var batch = new Batch { Name = "B1", Notes = "", CreateDateTime = DateTime.UtcNow };
        host.Db.Batches.Add(batch);
        host.Db.SaveChanges();
        var ids = await host.OrdersAsync("A", "SO-1", "SO-2");
        foreach (var o in host.Db.OrderHeaders) o.BatchId = batch.Id;
        host.Db.SaveChanges();
        var batchCompletes = new List<BatchComplete>();

        // This overload takes no user name and is called on the concrete type; it returns true
        // even though the batch stays open.
        Assert.True(await ActivatorUtilities.CreateInstance<LegacyOrderHeaderService>(host.Provider).CompleteOrderAsync(ids[0], _ => { }, batchCompletes.Add));

        // No BatchComplete is raised because SO-2 still keeps B1 open, yet SO-1 is taken off the
        // batch.
        Assert.Empty(batchCompletes);
        Assert.Equal(BatchStatus.Available, host.Db.Batches.AsNoTracking().Single().Status);
        Assert.Null(host.Db.OrderHeaders.AsNoTracking().Single(o => o.Id == ids[0]).BatchId);
    }

    [Fact]
    public async Task Removing_an_order_from_its_batch_without_a_user_writes_no_completion()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var batch = new Batch { Name = "B1", Notes = "", CreateDateTime = DateTime.UtcNow };
        host.Db.Batches.Add(batch);
        host.Db.SaveChanges();
        var id = (await host.OrdersAsync("A", "SO-1"))[0];
        host.Db.OrderHeaders.Single().BatchId = batch.Id;
        host.Db.SaveChanges();

        // This overload takes no user name; both callbacks are ignored and only the history log is
        // checked.
        Assert.True(await Service(host).RemoveFromBatchAsync(id, _ => { }, _ => { }));

        // Ordered by id, the log after OrderCreated holds only ResetPicks and then
        // RemoveFromBatch, with no completion entry between them.
        Assert.Equal([HistoryLogRecordType.OrderCreated, HistoryLogRecordType.ResetPicks, HistoryLogRecordType.RemoveFromBatch],
            host.Db.HistoryLogs.OrderBy(h => h.Id).Select(h => h.Type));
    }

    [Fact]
    public async Task Delete_refuses_an_order_on_a_batch_and_deletes_one_that_is_not()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var service = Service(host);
        var ids = await host.OrdersAsync("A", "SO-1", "SO-2");
        var batch = new Batch { Name = "B1", Notes = "", CreateDateTime = DateTime.UtcNow };
        host.Db.Batches.Add(batch);
        host.Db.SaveChanges();
        host.Db.OrderHeaders.Single(o => o.Id == ids[0]).BatchId = batch.Id;
        host.Db.SaveChanges();

        // SO-1 is on B1, so its delete returns Error and leaves it in place; SO-2 has no batch and
        // is deleted.
        Assert.Equal(ServiceResponseStatus.Error, (await service.DeleteOrderAsync(ids[0])).Status);
        Assert.Equal(ServiceResponseStatus.Success, (await service.DeleteOrderAsync(ids[1])).Status);
        Assert.Equal(["SO-1"], host.Db.OrderHeaders.Select(o => o.OrderNumber));
    }
}
