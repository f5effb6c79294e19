/*
 * Covers batch management through IPickTicketBatchService: adding tickets, renaming, assigning to
 * and removing from a device, holding, releasing, resetting picks, deleting, and how a batch's
 * status follows its tickets. Each test builds a container with the mediator and
 * AddPickTicketBatchService, so ticket and batch events reach the status recalculation handler. It
 * then seeds order SO-1 of 9 x SKU1 with pick tickets of 2 made by IPickTicketCreateService and a
 * batch B1 made by IPickTicketBatchCreateService. Assertions read saved rows, and error cases
 * check only the ErrorOr code.
 */
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Kits;
using CYNOTIA.Mgr.Services.PickTicketBatches.Core;
using CYNOTIA.Mgr.Services.PickTicketBatches.Core.Models;
using CYNOTIA.Mgr.Services.PickTicketBatches.Create;
using CYNOTIA.Mgr.Services.PickTicketBatches.Create.Models;
using CYNOTIA.Mgr.Services.PickTickets.Core;
using CYNOTIA.Mgr.Services.PickTickets.Create;
using CYNOTIA.Mgr.Services.PickTickets.Create.Models;
using CYNOTIA.Mgr.Services.Tags;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace CYNOTIA.Tests.Services.Picking;

/// <summary>
/// J39, IPickTicketBatchService and PickTicketBatchStatusRecalculationHandler (found by the generated
/// mediator) on the SQLite stand-in. Needs SQL Server (not run here): GetOpenBatchCompartmentsAsync
/// translates to SQL APPLY, which SQLite refuses.
/// </summary>
public class PickTicketBatchTests
{
    /// <summary>
    /// The context is a singleton shared with the test. AddMediator's scoped lifetime matches the
    /// scoped services its handlers use. AddPickTicketBatchService uses TryAdd, so it adds only
    /// what these explicit registrations don't already supply.
    /// </summary>
    private static ServiceProvider Build(ManagerContext ctx)
    {
        var services = new ServiceCollection();
        services.AddSingleton(ctx);
        services.AddLogging();
        services.AddMediator((MediatorOptions o) => o.ServiceLifetime = ServiceLifetime.Scoped);
        services.AddScoped<ITagService, TagService>();
        services.AddScoped<IKitExpansionService, KitExpansionService>();
        services.AddScoped<IPickTicketCreateService, PickTicketCreateService>();
        services.AddScoped<IPickTicketBatchCreateService, PickTicketBatchCreateService>();
        services.AddPickTicketBatchService();
        return services.BuildServiceProvider();
    }

    /// <summary>Sales order SO-1 (line of 9 x SKU1), <paramref name="count"/> tickets of 2 on it, the first <paramref name="batched"/> in batch B1.</summary>
    private static async Task<(Guid BatchId, Guid[] Tickets)> SeedAsync(ManagerContext ctx, IServiceProvider sp, int count, int batched)
    {
        // Unused string fields are set to empty strings, so the direct save below has a value for
        // each of them.
        var order = new SalesOrder
        {
            OrderNumber = "SO-1", ClientOrderNumber = "", Notes = "", ExternalId = "", ExternalSystem = "",
            Barcode = "", CustomField1 = "", CustomField2 = "", CustomField3 = "", CustomField4 = "",
        };
        // A line of 9 leaves room for up to four tickets of 2. The tests here create two or three.
        order.OrderLines.Add(new ItemOrderLine { LineNumber = 1, Quantity = 9, ItemMaster = new ItemMaster { ItemNumber = "SKU1" } });
        ctx.Orders.Add(order);
        // This is the only device. One theory case reads its name, SCANNER-1, back from a history
        // log.
        ctx.Devices.Add(new Device { Name = "SCANNER-1" });
        // The order is saved first so that it and its line have the ids the ticket create data
        // refers to.
        await ctx.SaveChangesAsync();
        var create = sp.GetRequiredService<IPickTicketCreateService>();
        var tickets = new Guid[count];
        for (var i = 0; i < count; i++)
        {
            // Each ticket asks for 2 of the single order line, found with Single() because the
            // seed creates only one.
            var data = new CreatePickTicketWithIds { OrderId = order.Id, PickTicketLines = [new() { LineId = ctx.ItemOrderLines.Single().Id, Quantity = 2 }] };
            tickets[i] = (await create.CreateAsync(data, new CreatePickTicketConfig(), "tester")).Value;
        }

        // Only the first batched tickets go into B1. With count 3 and batched 1, t[1] and t[2]
        // start outside any batch.
        var batch = new CreatePickTicketBatchWithIds { Name = "B1", PickTicketIds = tickets.Take(batched).ToList() };
        return ((await sp.GetRequiredService<IPickTicketBatchCreateService>().CreateAsync(batch, "tester")).Value, tickets);
    }

    /// <summary>
    /// Reads with AsNoTracking so that name, sequence and status come from the saved row and not
    /// from a tracked copy changed in memory.
    /// </summary>
    private static PickTicketBatch Batch(ManagerContext ctx, Guid id) => ctx.PickTicketBatches.AsNoTracking().Single(b => b.Id == id);

    /// <summary>
    /// Starts with three tickets, one of them in B1. Adding the other two makes three in the batch
    /// before the rename, device round trip and delete.
    /// </summary>
    [Fact]
    public async Task J39_adds_tickets_to_a_batch_renames_it_puts_it_on_a_device_and_deletes_it()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, t) = await SeedAsync(ctx, sp, 3, 1);
        var service = sp.GetRequiredService<IPickTicketBatchService>();

        Assert.False((await service.AddPickTicketsToBatchAsync(batchId, [t[1], t[2]])).IsError);
        Assert.Equal(3, ctx.PickTickets.Count(pt => pt.BatchId == batchId));
        Assert.False((await service.UpdateAsync(new UpdatePickTicketBatch { Id = batchId, Name = "Morning", Sequence = 2, Notes = "n" })).IsError);
        // Each Batch call is a fresh read, so all three values are confirmed as saved.
        Assert.Equal(("Morning", 2, "n"), (Batch(ctx, batchId).Name, Batch(ctx, batchId).Sequence, Batch(ctx, batchId).Notes));

        var deviceId = ctx.Devices.Single().Id;
        // Assigning the batch stamps the device on every ticket line in it, which here means all
        // three lines.
        Assert.False((await service.AssignPickTicketsToDeviceAsync(batchId, deviceId)).IsError);
        Assert.All(ctx.PickTicketLines.AsNoTracking().ToList(), l => Assert.Equal(deviceId, l.DeviceId));
        Assert.False((await service.RemoveFromDeviceAsync(batchId, "tester")).IsError);
        Assert.All(ctx.PickTicketLines.AsNoTracking().ToList(), l => Assert.Null(l.DeviceId));
        // Removal from the device leaves three ClearActiveFlag logs, and they carry the batch's
        // new name, Morning, not B1.
        Assert.Equal(3, ctx.HistoryLogs.Count(h => h.Type == HistoryLogRecordType.ClearActiveFlag && h.Batch == "Morning"));

        // This overload deletes by name. The batch goes, but its three tickets remain with no
        // BatchId.
        Assert.False((await service.DeleteAsync("Morning")).IsError);
        Assert.Empty(ctx.PickTicketBatches);
        Assert.Equal(3, ctx.PickTickets.AsNoTracking().Count(pt => pt.BatchId == null));
    }

    /// <summary>
    /// Device assignment must work when none of the batch's entities are tracked.
    /// </summary>
    [Fact]
    public async Task J39_puts_the_lines_of_a_batch_on_a_device_in_a_new_request()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, _) = await SeedAsync(ctx, sp, 2, 2);
        var deviceId = ctx.Devices.Single().Id;
        ctx.ChangeTracker.Clear(); // a new request: nothing tracked yet

        Assert.False((await sp.GetRequiredService<IPickTicketBatchService>().AssignPickTicketsToDeviceAsync(batchId, deviceId)).IsError);

        // A null DeviceId maps to 0, so an unassigned line would break the match with the two
        // expected device ids.
        Assert.Equal([deviceId, deviceId], ctx.PickTicketLines.AsNoTracking().Select(l => l.DeviceId ?? 0).ToList());
    }

    [Fact]
    public async Task J39_batch_status_recalculated_after_its_tickets_complete()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, t) = await SeedAsync(ctx, sp, 2, 2);
        var batches = sp.GetRequiredService<IPickTicketBatchService>();
        var tickets = sp.GetRequiredService<IPickTicketService>();

        // holding and releasing the batch's tickets: the handler follows each ticket event
        Assert.False((await batches.HoldPickTicketsAsync(batchId, "tester")).IsError);
        // Holding every ticket in the batch turns the batch OnHold through the recalculation
        // handler.
        Assert.Equal(PickTicketBatchStatus.OnHold, Batch(ctx, batchId).Status);
        // The hold log is written under the user "service", not the "tester" passed to the call.
        Assert.Equal("service", ctx.HistoryLogs.Single(h => h.Type == HistoryLogRecordType.PickTicketHold && h.Batch == "B1").User);
        Assert.False((await batches.ReleasePickTicketsAsync(batchId, "tester")).IsError);
        Assert.Equal(PickTicketBatchStatus.Available, Batch(ctx, batchId).Status);

        // 1 of 2 picked on each ticket: InProgress; still InProgress with one ticket complete
        ctx.Picks.AddRange(ctx.PickTicketLines.ToList().Select(l => new Pick { PickTicketLineId = l.Id, Quantity = 1, LpnNumber = "" }));
        await ctx.SaveChangesAsync();
        Assert.False((await tickets.RecalculateAllStatusesForPickTicketsAsync(t)).IsError);
        Assert.Equal(PickTicketBatchStatus.InProgress, Batch(ctx, batchId).Status);
        Assert.False((await tickets.CompletePickTicketAsync(t[0], "picker")).IsError);
        // With one of two tickets complete, the batch stays InProgress until the last one
        // completes.
        Assert.Equal(PickTicketBatchStatus.InProgress, Batch(ctx, batchId).Status);

        Assert.False((await tickets.CompletePickTicketAsync(t[1], "picker")).IsError);
        Assert.Equal(PickTicketBatchStatus.Complete, Batch(ctx, batchId).Status);
        // The BatchComplete log carries the user of the completing call, "picker".
        Assert.Equal("picker", ctx.HistoryLogs.Single(h => h.Type == HistoryLogRecordType.BatchComplete && h.Batch == "B1").User);
    }

    /// <summary>
    /// Each row starts B1 InProgress with two ticket statuses written directly. It may also mark
    /// the first ticket's first line active on the device. It then checks the recalculated status
    /// and the single B1 log, if any. For example, OnHold plus Complete gives Available with no
    /// log. Both Available with an active line stays Available but logs AssignedBatch. InProgress
    /// plus OnHold with an active line stays InProgress with no log.
    /// </summary>
    [Theory]
    [InlineData(PickTicketStatus.Complete, PickTicketStatus.Complete, false, PickTicketBatchStatus.Complete, HistoryLogRecordType.BatchComplete)]
    [InlineData(PickTicketStatus.OnHold, PickTicketStatus.OnHold, false, PickTicketBatchStatus.OnHold, HistoryLogRecordType.PickTicketHold)]
    [InlineData(PickTicketStatus.OnHold, PickTicketStatus.Complete, false, PickTicketBatchStatus.Available, null)]
    [InlineData(PickTicketStatus.Available, PickTicketStatus.Available, true, PickTicketBatchStatus.Available, HistoryLogRecordType.AssignedBatch)]
    [InlineData(PickTicketStatus.InProgress, PickTicketStatus.OnHold, true, PickTicketBatchStatus.InProgress, null)]
    public async Task J39_batch_status_follows_its_tickets_from_in_progress(PickTicketStatus first, PickTicketStatus second, bool activeOnDevice, PickTicketBatchStatus expected, HistoryLogRecordType? logged)
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, t) = await SeedAsync(ctx, sp, 2, 2);
        // Statuses are written straight to the rows, bypassing the services, so only the explicit
        // RecalculateBatchStatusAsync reacts to them.
        ctx.PickTicketBatches.Single().Status = PickTicketBatchStatus.InProgress;
        ctx.PickTickets.Single(pt => pt.Id == t[0]).Status = first;
        ctx.PickTickets.Single(pt => pt.Id == t[1]).Status = second;
        var line = ctx.PickTicketLines.First(l => l.PickTicketId == t[0]);
        (line.DeviceId, line.PickActive) = activeOnDevice ? ((int?)ctx.Devices.Single().Id, true) : (null, false);
        await ctx.SaveChangesAsync();

        Assert.False((await sp.GetRequiredService<IPickTicketBatchService>().RecalculateBatchStatusAsync(batchId)).IsError);

        Assert.Equal(expected, Batch(ctx, batchId).Status);
        // SingleOrDefault also checks that at most one B1 log exists. When logged is null, there
        // must be none.
        Assert.Equal(logged, ctx.HistoryLogs.SingleOrDefault(h => h.Batch == "B1")?.Type);
        if (logged == HistoryLogRecordType.AssignedBatch)
        {
            Assert.Equal("SCANNER-1", ctx.HistoryLogs.Single(h => h.Batch == "B1").Device);
        }
    }

    /// <summary>
    /// Starts with three tickets: t[0] in B1, t[1] in a second batch B2, and t[2] in no batch.
    /// Every failing call is checked by code only.
    /// </summary>
    [Fact]
    public async Task J39_batch_service_errors()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, t) = await SeedAsync(ctx, sp, 3, 1);
        var service = sp.GetRequiredService<IPickTicketBatchService>();
        // B2 exists so that renaming B1 to B2 conflicts and adding t[1], already in B2, to B1
        // conflicts.
        var otherBatch = (await sp.GetRequiredService<IPickTicketBatchCreateService>().CreateAsync(new CreatePickTicketBatchWithIds { Name = "B2", PickTicketIds = [t[1]] }, "tester")).Value;
        string Code<T>(ErrorOr<T> r) => r.FirstError.Code;

        // update: blank name, unknown batch, a taken name
        Assert.Equal("General.Validation", Code(await service.UpdateAsync(new UpdatePickTicketBatch { Id = batchId, Name = " " })));
        Assert.Equal("General.NotFound", Code(await service.UpdateAsync(new UpdatePickTicketBatch { Id = Guid.NewGuid(), Name = "X" })));
        Assert.Equal("General.Conflict", Code(await service.UpdateAsync(new UpdatePickTicketBatch { Id = batchId, Name = "B2" })));

        // adding: unknown batch or ticket, a ticket on another batch, a complete ticket
        Assert.Equal("General.NotFound", Code(await service.AddPickTicketsToBatchAsync(Guid.NewGuid(), [t[2]])));
        Assert.Equal("General.NotFound", Code(await service.AddPickTicketsToBatchAsync(batchId, [Guid.NewGuid()])));
        Assert.Equal("General.Conflict", Code(await service.AddPickTicketsToBatchAsync(batchId, [t[1]])));
        // A Complete ticket can't join a batch. The status is saved so the service reads it from
        // the database.
        ctx.PickTickets.Single(pt => pt.Id == t[2]).Status = PickTicketStatus.Complete;
        await ctx.SaveChangesAsync();
        Assert.Equal("General.Validation", Code(await service.AddPickTicketsToBatchAsync(batchId, [t[2]])));

        // no user, unknown batch, unknown device
        Assert.Equal("General.Validation", Code(await service.HoldPickTicketsAsync(batchId, " ")));
        // An empty user string is refused just like a blank one.
        Assert.Equal("General.Validation", Code(await service.RemoveFromCartAsync(batchId, "")));
        Assert.Equal("General.NotFound", Code(await service.ReleasePickTicketsAsync(Guid.NewGuid(), "tester")));
        Assert.Equal("General.NotFound", Code(await service.DeleteAsync("nope")));
        // The seed never creates a device with id 999.
        Assert.Equal("General.NotFound", Code(await service.AssignPickTicketsToDeviceAsync(batchId, 999)));

        // a line active on a device blocks device assignment and deletion; picks block cart removal and deletion
        var line = ctx.PickTicketLines.Single(l => l.PickTicketId == t[0]);
        // PickActive on B1's only line marks the batch as in use on a device.
        line.PickActive = true;
        await ctx.SaveChangesAsync();
        Assert.Equal("General.Validation", Code(await service.AssignPickTicketsToDeviceAsync(batchId, ctx.Devices.Single().Id)));
        Assert.Equal("General.Validation", Code(await service.DeleteAsync(batchId)));
        // The flag is cleared before the pick is added, so the next two refusals come with the
        // pick present and no line active.
        line.PickActive = false;
        ctx.Picks.Add(new Pick { PickTicketLineId = line.Id, Quantity = 1, LpnNumber = "" });
        await ctx.SaveChangesAsync();
        Assert.Equal("General.Validation", Code(await service.RemoveFromCartAsync(batchId, "tester")));
        Assert.Equal("General.Validation", Code(await service.DeleteAsync(batchId)));

        // a complete batch takes no device
        ctx.PickTicketBatches.Single(b => b.Id == batchId).Status = PickTicketBatchStatus.Complete;
        await ctx.SaveChangesAsync();
        // Once the batch status is Complete, device assignment is refused.
        Assert.Equal("General.Validation", Code(await service.AssignPickTicketsToDeviceAsync(batchId, ctx.Devices.Single().Id)));
        // No deletion attempt succeeded, so both B1 and B2 remain.
        Assert.Equal(2, ctx.PickTicketBatches.Count());
    }

    /// <summary>
    /// Two batched tickets each get a pick of 1. Resetting the batch removes every pick row.
    /// </summary>
    [Fact]
    public async Task J39_resets_the_picks_of_every_ticket_on_a_batch()
    {
        using var ctx = TestDb.Create();
        using var sp = Build(ctx);
        var (batchId, _) = await SeedAsync(ctx, sp, 2, 2);
        ctx.Picks.AddRange(ctx.PickTicketLines.ToList().Select(l => new Pick { PickTicketLineId = l.Id, Quantity = 1, LpnNumber = "" }));
        await ctx.SaveChangesAsync();

        Assert.False((await sp.GetRequiredService<IPickTicketBatchService>().ResetPicksAsync(batchId, "tester")).IsError);

        Assert.Empty(ctx.Picks.AsNoTracking());
    }
}
