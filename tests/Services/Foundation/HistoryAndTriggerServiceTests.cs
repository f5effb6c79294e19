using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.HistoryLogs;
using CYNOTIA.Mgr.Services.SystemTriggers;
using ErrorOr;

#pragma warning disable CS0618 // HistoryLog and HostTrigger are obsolete legacy tables

namespace CYNOTIA.Tests.Services.Foundation;

/// <summary>J17 history log and host triggers: IHistoryLogService, ISystemTriggerService.</summary>
public class HistoryAndTriggerServiceTests
{
    [Fact]
    public async Task Order_history_is_read_by_order_number_oldest_first()
    {
        using var host = new CallerHost();
        var legacy = new OrderHeader { OrderNumber = "A-1" };
        var sales = new SalesOrder { OrderNumber = "S-1" };
        var work = new WorkOrder { OrderNumber = "W-1" };
        var now = DateTime.UtcNow;
        host.Seed(legacy, sales, work,
            new HistoryLog { OrderNumber = "A-1", RecordDateTime = now, Notes = "second" },
            new HistoryLog { OrderNumber = "A-1", RecordDateTime = now.AddMinutes(-5), Notes = "first" },
            new HistoryLog { OrderNumber = "S-1", RecordDateTime = now, Notes = "sales" },
            new HistoryLog { OrderNumber = "W-1", RecordDateTime = now, Notes = "work" });
        var history = host.Get<IHistoryLogService>();

        Assert.Equal(["first", "second"], (await history.GetOrderHistoryAsync(legacy.Id)).Select(h => h.Notes));
        Assert.Equal(["sales"], (await history.GetSalesOrderHistoryAsync(sales.Id)).Select(h => h.Notes));
        Assert.Equal(["work"], (await history.GetWorkOrderHistoryAsync(work.Id)).Select(h => h.Notes));
        Assert.Empty(await history.GetOrderHistoryAsync(999));
        Assert.Empty(await history.GetSalesOrderHistoryAsync(work.Id));
    }

    [Fact]
    public async Task Host_triggers_are_created_listed_updated_and_deleted()
    {
        using var host = new CallerHost();
        var triggers = host.Get<ISystemTriggerService>();

        var id = (await triggers.CreateAsync(new HostTrigger { TriggerType = HostTriggerType.PickComplete, URL = "https://host/pick", Queue = "q" })).Value;
        await triggers.CreateAsync(new HostTrigger { TriggerType = HostTriggerType.OrderComplete, URL = "https://host/order", Queue = "q" });

        Assert.Equal(2, (await triggers.GetAllTriggersAsync()).Count());
        Assert.Equal(["https://host/pick"], (await triggers.GetTriggersByTypeAsync(HostTriggerType.PickComplete)).Select(t => t.URL));

        var trigger = await triggers.GetTriggerByIdAsync(id);
        trigger!.EnableRetry = true;
        trigger.RetryCount = 3;
        Assert.False((await triggers.UpdateAsync(trigger)).IsError);
        Assert.Equal(3, (await triggers.GetTriggerByIdAsync(id))!.RetryCount);

        Assert.False((await triggers.DeleteAsync(id)).IsError);
        Assert.Null(await triggers.GetTriggerByIdAsync(id));
    }

    [Fact]
    public async Task Triggers_need_a_url_and_an_existing_id()
    {
        using var host = new CallerHost();
        var triggers = host.Get<ISystemTriggerService>();

        Assert.Equal(ErrorType.Validation, (await triggers.CreateAsync(new HostTrigger { URL = " ", Queue = "q" })).FirstError.Type);
        Assert.Equal(ErrorType.Validation, (await triggers.CreateAsync(null!)).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await triggers.UpdateAsync(new HostTrigger { Id = 999, URL = "https://x", Queue = "q" })).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await triggers.DeleteAsync(999)).FirstError.Type);
    }
}
