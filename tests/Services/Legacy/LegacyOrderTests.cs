/*
 * Tests the newer import path of ILegacyOrderService and the open-quantity queries of
 * ILegacyOrderDetailService, both resolved from the host's container. Results come back as ErrorOr
 * values, and FirstError.Type tells a missing item (NotFound), a bad quantity (Validation) and a
 * repeated number or a completed order (Conflict) apart.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy;
using CYNOTIA.Mgr.Services.ZZZLegacy.NewerModels;
using ErrorOr;
using Microsoft.EntityFrameworkCore;

#pragma warning disable CS0618

namespace CYNOTIA.Tests.Services.Legacy;

/// <summary>J51 legacy orders on the SQLite stand-in: import by name, look up with details, open line
/// quantities, pick reset and batch removal. Nothing here needs SQL Server.</summary>
public class LegacyOrderTests
{
    /// <summary>
    /// Same tuple shorthand as the header tests, but it builds the newer LegacyImportOrder with
    /// OrderLines.
    /// </summary>
    private static LegacyImportOrder Order(string number, params (string Item, int Qty)[] lines) => new()
    {
        OrderNumber = number,
        OrderLines = lines.Select(l => new LegacyImportOrderLine { ItemNumber = l.Item, Quantity = l.Qty }).ToList(),
    };

    [Fact]
    public async Task Imported_order_is_found_with_its_details_and_counts_as_open()
    {
        using var host = new LegacyHost();
        var items = host.Items("A", "B");
        var orders = host.Get<ILegacyOrderService>();

        // A appears twice, with 2 and then 1.
        Assert.False((await orders.ImportAsync(Order("SO-1", ("A", 2), ("B", 5), ("A", 1)))).IsError);

        var order = await host.Db.OrderHeaders.AsNoTracking().Include(o => o.OrderDetails).SingleAsync(o => o.OrderNumber == "SO-1");
        // The repeated item is not merged: three input lines give three details, numbered 1 to 3.
        Assert.Equal([1, 2, 3], order.OrderDetails.Select(d => d.LineNumber).Order());
        Assert.Equal(LegacyOrderStatus.Available, order.OrderStatus);

        // Open quantities are summed per item: A gives 2 + 1 = 3 and B gives 5.
        var open = (await host.Get<ILegacyOrderDetailService>().GetTotalOpenOrderLineQtyForItemsAsync(items.Select(i => i.Id), false)).Value;
        Assert.Equal(3, open[items[0].Id]);
        Assert.Equal(5, open[items[1].Id]);
        // The breakdown for A has one entry, and it carries the same total of 3.
        Assert.Equal(3, (await host.Get<ILegacyOrderDetailService>().GetTotalOpenOrderLineQtyForItemsByBreakdownAsync([items[0].Id], true, false)).Value[items[0].Id].Single().Quantity);
    }

    [Fact]
    public async Task Lines_of_a_cancelled_order_are_not_open()
    {
        using var host = new LegacyHost();
        var item = host.Items("A")[0];
        var ids = await host.OrdersAsync("A", "SO-1", "SO-2");
        // Error is the legacy header status of a cancelled order.
        host.Db.OrderHeaders.Single(o => o.Id == ids[1]).OrderStatus = LegacyOrderStatus.Error;
        // Once SO-2 is marked Error, only SO-1's line still counts, giving 1; the three queries
        // below must agree on that.
        host.Db.SaveChanges();

        var details = host.Get<ILegacyOrderDetailService>();
        Assert.Equal(1, (await details.GetTotalOpenOrderLineQtyForItemAsync(item.Id, false)).Value);
        Assert.Equal(1, (await details.GetTotalOpenOrderLineQtyForItemsAsync([item.Id], false)).Value[item.Id]);
        Assert.Equal(1, (await details.GetTotalOpenOrderLineQtyForItemsByBreakdownAsync([item.Id], true, false)).Value[item.Id].Single().Quantity);
    }

    [Fact]
    public async Task Import_rules_and_pick_reset()
    {
        using var host = new LegacyHost();
        host.Items("A");
        var orders = host.Get<ILegacyOrderService>();

        // An unknown item is NotFound here, whereas the header service's add creates it. A zero
        // quantity is Validation. Neither failed import keeps the number, since SO-1 is accepted
        // next and then refused as a Conflict on the repeat.
        Assert.Equal(ErrorType.NotFound, (await orders.ImportAsync(Order("SO-1", ("nope", 1)))).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await orders.ImportAsync(Order("SO-1", ("A", 0)))).FirstError.Type);
        Assert.False((await orders.ImportAsync(Order("SO-1", ("A", 1)))).IsError);
        Assert.Equal(ErrorType.Conflict, (await orders.ImportAsync(Order("SO-1", ("A", 1)))).FirstError.Type);

        var user = host.User();
        var order = host.Db.OrderHeaders.Include(o => o.OrderDetails).Single();
        // Both the header and its line are marked Complete so the next two calls act on a finished
        // order.
        order.OrderStatus = LegacyOrderStatus.Complete;
        order.OrderDetails.Single().Status = OrderDetailStatus.Complete;
        host.Db.SaveChanges();

        var locked = new List<int>();
        // A completed order cannot be removed from a batch; the exact match on locked below shows
        // this refusal reported no locked id.
        Assert.Equal(ErrorType.Conflict, (await orders.RemoveFromBatchAsync(order.Id, user.Id, locked.AddRange, _ => { })).FirstError.Type);
        // Resetting picks still works on the completed order: it returns the order id, reports it
        // as locked, sets the line back to Available and logs ResetPicks last.
        Assert.Equal(order.Id, (await orders.ResetPicksAsync(order.Id, user.Id, locked.AddRange)).Value);
        Assert.Equal([order.Id], locked);
        Assert.Equal(OrderDetailStatus.Available, host.Db.OrderDetails.AsNoTracking().Single().Status);
        Assert.Equal(HistoryLogRecordType.ResetPicks, host.Db.HistoryLogs.OrderBy(h => h.Id).Last().Type);
    }
}
