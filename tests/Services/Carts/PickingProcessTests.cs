/*
 * Creates picking processes, links them to carts and unlinks them through IPickingProcessService
 * on CartsHost, passing "tester" as the acting user. Carts come from ICartService stubs, and a
 * cart counts as busy once a pick ticket line of another process sits on it.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Carts;
using CYNOTIA.Mgr.Services.PickingProcesses;
using CYNOTIA.Mgr.Services.PickingProcesses.Models;
using ErrorOr;

namespace CYNOTIA.Tests.Services.Carts;

/// <summary>J41 picking processes on the SQLite stand-in. The duplicate-key catch after a racing
/// insert recognises SQL Server's error numbers only and is not exercised here.</summary>
public class PickingProcessTests
{
    [Fact]
    public async Task J41_picking_process_create_with_carts_update_link_and_unlink()
    {
        using var host = new CartsHost();
        var carts = host.Get<ICartService>();
        var c1 = (await carts.CreateStubAsync("C1", null)).Value;
        var c2 = (await carts.CreateStubAsync("C2", null)).Value;
        var processes = host.Get<IPickingProcessService>();

        // C1 is listed twice, yet the later count of removed links shows it was linked only once.
        var id = (await processes.CreateAsync(new AddOrUpdatePickingProcess { Name = "Cart pick", CartIds = [c1, c1] }, "tester")).Value;
        Assert.False((await processes.UpdateAsync(new AddOrUpdatePickingProcess { Id = id, Name = "CART PICK", Description = "d" }, "tester")).IsError);
        // The process is found by its new name, so the case-only rename was stored.
        var read = (await processes.GetPickingProcessAsync("CART PICK")).Value;
        Assert.Equal((id, "d"), (read.Id, read.Description));

        var link = (await processes.AddCartAsync(id, c2, "tester")).Value;
        Assert.Equal(ErrorType.Conflict, (await processes.AddCartAsync(id, c2, "tester")).FirstError.Type);
        Assert.False((await processes.RemoveCartAsync(link)).IsError);
        // C2's link is already gone and C1 has one link, so removing both reports 1.
        Assert.Equal(1, (await processes.RemoveCartsAsync(id, [c1, c2])).Value);
        host.Db.ChangeTracker.Clear(); // a new request: the set-based unlink above bypassed this context's tracked links
        Assert.False((await processes.DeleteAsync(id)).IsError);
        Assert.Equal(ErrorType.NotFound, (await processes.GetPickingProcessAsync(id)).FirstError.Type);
    }

    [Fact]
    public async Task Add_carts_skips_carts_carrying_another_process_work()
    {
        using var host = new CartsHost();
        var carts = host.Get<ICartService>();
        var busy = (await carts.CreateStubAsync("BUSY", null)).Value;
        var free = (await carts.CreateStubAsync("FREE", null)).Value;
        var processes = host.Get<IPickingProcessService>();
        var target = (await processes.CreateAsync(new AddOrUpdatePickingProcess { Name = "A" }, "tester")).Value;
        var otherId = (await processes.CreateAsync(new AddOrUpdatePickingProcess { Name = "B" }, "tester")).Value;
        // The PickingProcess object only supplies PickTicket with the process id and is not saved
        // again; the ticket's line on BUSY ties that cart to process B.
        host.PickTicket("SO-1", 1, busy, new PickingProcess { Id = otherId });

        // FREE is listed twice yet links once, so LinkedCount is 1. BUSY is skipped and reported
        // by label instead of failing the call.
        var result = (await processes.AddCartsAsync(target, [busy, free, free], "tester")).Value;
        Assert.Equal(1, result.LinkedCount);
        Assert.Equal(["BUSY"], result.SkippedCartLabels);
        Assert.Equal(ErrorType.Conflict, (await processes.AddCartAsync(target, busy, "tester")).FirstError.Type);
        // Process names clash regardless of case, and on the next line an unknown cart id, 999,
        // fails creation with NotFound.
        Assert.Equal(ErrorType.Conflict, (await processes.CreateAsync(new AddOrUpdatePickingProcess { Name = "a" }, "tester")).FirstError.Type);
        Assert.Equal(ErrorType.NotFound, (await processes.CreateAsync(new AddOrUpdatePickingProcess { Name = "C", CartIds = [999] }, "tester")).FirstError.Type);
    }
}
