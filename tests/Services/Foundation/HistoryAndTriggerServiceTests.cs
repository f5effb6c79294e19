/*
 * History log queries and host-trigger CRUD are checked on a CallerHost. The first test seeds a
 * legacy order, a sales order and a work order with log rows keyed only by order number. It checks
 * that each query returns just that order's notes, oldest first. The second test walks one trigger
 * through create, list, type filter, update and delete, then compares refusals by ErrorType.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.HistoryLogs;
using CYNOTIA.Mgr.Services.SystemTriggers;
using static CYNOTIA.Tests.Services.Foundation.CallerHost;
using static ErrorOr.ErrorType;

#pragma warning disable CS0618 // HistoryLog and HostTrigger are legacy tables

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J17 history log and host triggers: IHistoryLogService, ISystemTriggerService.</summary>
public class HistoryAndTriggerServiceTests
{
    [Fact]
    public async Task Order_history_by_order_number_oldest_first()
    {
        using var host = new CallerHost();
        var (legacy, sales, work) = (new OrderHeader { OrderNumber = "A" }, new SalesOrder { OrderNumber = "S" }, new WorkOrder { OrderNumber = "W" });
        // Each time is offset in minutes, so "first" at -5 sorts before "second" at 0 even though
        // it is seeded after it.
        HistoryLog Log(string o, int m, string n) => new() { OrderNumber = o, RecordDateTime = DateTime.UtcNow.AddMinutes(m), Notes = n };
        host.Seed(legacy, sales, work, Log("A", 0, "second"), Log("A", -5, "first"), Log("S", 0, "sales"), Log("W", 0, "work"));
        var history = host.Get<IHistoryLogService>();

        // The query takes the order's id while the log rows hold only its number, and the result
        // order shows sorting by time, not by insertion.
        Assert.Equal(["first", "second"], (await history.GetOrderHistoryAsync(legacy.Id)).Select(h => h.Notes));
        Assert.Equal(["sales"], (await history.GetSalesOrderHistoryAsync(sales.Id)).Select(h => h.Notes));
        Assert.Equal(["work"], (await history.GetWorkOrderHistoryAsync(work.Id)).Select(h => h.Notes));
        // An unknown order id gives an empty list, not an error.
        Assert.Empty(await history.GetOrderHistoryAsync(999));
    }

    [Fact]
    public async Task Host_triggers_need_url_and_known_id()
    {
        using var host = new CallerHost();
        var triggers = host.Get<ISystemTriggerService>();
        var id = (await triggers.CreateAsync(new HostTrigger { TriggerType = HostTriggerType.PickComplete, URL = "http://h/p", Queue = "q" })).Value;

        Assert.Single(await triggers.GetAllTriggersAsync());
        Assert.Single(await triggers.GetTriggersByTypeAsync(HostTriggerType.PickComplete));
        Assert.Empty(await triggers.GetTriggersByTypeAsync(HostTriggerType.OrderComplete));
        var trigger = (await triggers.GetTriggerByIdAsync(id))!;
        // The fetched entity is changed and passed back whole to UpdateAsync.
        trigger.RetryCount = 3;
        Assert.False((await triggers.UpdateAsync(trigger)).IsError);
        Assert.Equal(3, (await triggers.GetTriggerByIdAsync(id))!.RetryCount);
        Assert.False((await triggers.DeleteAsync(id)).IsError);
        Assert.Null(await triggers.GetTriggerByIdAsync(id));

        // A whitespace URL is refused as Validation, and TriggerType is left at its default.
        Assert.Equal(Validation, Err(await triggers.CreateAsync(new HostTrigger { URL = " ", Queue = "q" })));
        // Id 999 was never created, so both update and delete report NotFound.
        Assert.Equal(NotFound, Err(await triggers.UpdateAsync(new HostTrigger { Id = 999, URL = "http://x", Queue = "q" })));
        Assert.Equal(NotFound, Err(await triggers.DeleteAsync(999)));
    }
}
