/*
 * Creates pick ticket batches from ticket ids or ticket numbers. Batches can be split, grouped by
 * cart type, or made after reassigning the tickets' picking process. Every public path ends in
 * CreateSplitAsync or goes straight to CreateBatchAsync. That method checks the tickets, numbers
 * and names the batch, points each ticket at it, saves, then publishes a ticket event and a batch
 * event. Each batch is saved in its own call, so when a later batch fails, the batches made before
 * it stay stored. A reassignment is likewise saved before any batch is made.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketBatches.Create.Models;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Create;

/// <summary>
/// Written for IPickTicketBatchCreateService (not shipped). A batch takes tickets that are on no
/// batch and not complete; its number follows the highest batch number, and a blank name becomes
/// "Batch-{number}". Splitting: batchSize wins over numberOfBatches, which spreads the tickets as
/// evenly as it can; a split batch with a given name is named "{name}-{n}". The order shipments
/// carry no picking process, so reassigning touches the tickets only.
/// </summary>
public class PickTicketBatchCreateService : IPickTicketBatchCreateService
{
    private readonly ManagerContext _db;
    private readonly IPublisher _publisher;

    public PickTicketBatchCreateService(ManagerContext db, IPublisher publisher)
    {
        _db = db;
        _publisher = publisher;
    }

    public async Task<ErrorOr<Guid>> CreateAsync(CreatePickTicketBatchWithIds data, string createdBy)
    {
        // Makes exactly one batch with no splitting; a blank name is turned into Batch-{number}
        // downstream.
        return await CreateBatchAsync(data.PickTicketIds, data.Name, data, data.DeviceId, createdBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Guid>> CreateAsync(CreatePickTicketBatchWithNames data, string createdBy)
    {
        var numbers = data.PickTicketNumbers.Distinct().ToList();
        var tickets = await _db.PickTickets.AsNoTracking()
            .Where(pt => numbers.Contains(pt.PickTicketNumber))
            .Select(pt => new { pt.Id, pt.PickTicketNumber })
            .ToListAsync()
            .ConfigureAwait(false);

        // Finds the first requested number with no matching ticket; null means all were found.
        var missing = numbers.FirstOrDefault(n => tickets.All(t => t.PickTicketNumber != n));
        if (missing is not null)
        {
            return Error.NotFound("General.NotFound", $"Could not find pick ticket {missing}.");
        }

        int? deviceId = null;
        // A blank Device leaves deviceId null, while a named device that does not exist fails
        // rather than being ignored.
        if (!string.IsNullOrWhiteSpace(data.Device))
        {
            deviceId = await _db.Devices.Where(d => d.Name == data.Device).Select(d => (int?)d.Id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (deviceId is null)
            {
                return Error.NotFound("General.NotFound", $"Could not find device {data.Device}.");
            }
        }

        return await CreateBatchAsync(tickets.Select(t => t.Id).ToList(), data.Name, data, deviceId, createdBy).ConfigureAwait(false);
    }

    public async Task<ErrorOr<List<Guid>>> CreateAsync(CreatePickTicketBatchWithIds data, string createdBy, int? numberOfBatches = null, int? batchSize = null)
    {
        // Overload with split options; leaving both null gives one batch of all ids.
        return await CreateSplitAsync(data.PickTicketIds, data, createdBy, numberOfBatches, batchSize).ConfigureAwait(false);
    }

    public async Task<ErrorOr<List<Guid>>> CreateByAssignedCartTypeAsync(List<Guid> pickTicketIds, string createdBy, int? numberOfBatches = null, int? batchSize = null)
    {
        var groups = await _db.PickTickets.AsNoTracking()
            .Where(pt => pickTicketIds.Contains(pt.Id))
            .Select(pt => new { pt.Id, pt.CartTypeId })
            .ToListAsync()
            .ConfigureAwait(false);

        // Compares against the distinct input count, since the query returns each ticket once
        // however often its id was passed.
        if (groups.Count != pickTicketIds.Distinct().Count())
        {
            return Error.NotFound("General.NotFound", "Could not find one or more pick tickets.");
        }

        var ids = new List<Guid>();
        // One split per cart type, in ascending CartTypeId order, so the returned ids come grouped
        // by cart type.
        foreach (var group in groups.GroupBy(g => g.CartTypeId).OrderBy(g => g.Key))
        {
            // A fresh template carries no name, sequence, notes or device, so these batches get
            // Batch-{number} names, sequence 0 and no device.
            var template = new CreatePickTicketBatchWithIds { PickTicketIds = group.Select(g => g.Id).ToList() };
            var created = await CreateSplitAsync(template.PickTicketIds, template, createdBy, numberOfBatches, batchSize).ConfigureAwait(false);
            if (created.IsError)
            {
                return created.Errors;
            }

            ids.AddRange(created.Value);
        }

        return ids;
    }

    public async Task<ErrorOr<List<Guid>>> ReassignPickingProcessAndCreateAsync(CreatePickTicketBatchWithIds data, string createdBy, Guid? pickingProcessId, int? numberOfBatches = null, int? batchSize = null)
    {
        // The reassignment is saved before creation starts, so it stays even if creation then
        // fails.
        var reassigned = await ReassignPickingProcessAsync(data.PickTicketIds, pickingProcessId, createdBy).ConfigureAwait(false);
        if (reassigned.IsError)
        {
            return reassigned.Errors;
        }

        return await CreateAsync(data, createdBy, numberOfBatches, batchSize).ConfigureAwait(false);
    }

    public async Task<ErrorOr<List<Guid>>> ReassignPickingProcessAndCreateByAssignedCartTypeAsync(List<Guid> pickTicketIds, string createdBy, Guid? pickingProcessId, int? numberOfBatches = null, int? batchSize = null)
    {
        var reassigned = await ReassignPickingProcessAsync(pickTicketIds, pickingProcessId, createdBy).ConfigureAwait(false);
        if (reassigned.IsError)
        {
            return reassigned.Errors;
        }

        return await CreateByAssignedCartTypeAsync(pickTicketIds, createdBy, numberOfBatches, batchSize).ConfigureAwait(false);
    }

    private async Task<ErrorOr<Success>> ReassignPickingProcessAsync(List<Guid> pickTicketIds, Guid? pickingProcessId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
        {
            return Error.Validation("General.Validation", "Created by cannot be blank.");
        }

        // A null pickingProcessId skips the lookup and clears the process on every ticket found.
        if (pickingProcessId is { } ppId && !await _db.PickingProcesses.AnyAsync(pp => pp.Id == ppId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find picking process.");
        }

        // Ids with no ticket are skipped here; the creation step that follows reports them as not
        // found.
        var tickets = await _db.PickTickets.Where(pt => pickTicketIds.Contains(pt.Id)).ToListAsync().ConfigureAwait(false);
        var now = DateTime.UtcNow;
        foreach (var pickTicket in tickets)
        {
            pickTicket.PickingProcessId = pickingProcessId;
            pickTicket.UpdatedBy = updatedBy;
            pickTicket.UpdatedDateTime = now;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    private async Task<ErrorOr<List<Guid>>> CreateSplitAsync(List<Guid> pickTicketIds, CreatePickTicketBatchBase data, string createdBy, int? numberOfBatches, int? batchSize)
    {
        // The pattern is <= 0 only matches a non-null value, so null options pass, while zero or a
        // negative value is rejected before any query.
        if (batchSize is <= 0 || numberOfBatches is <= 0)
        {
            return Error.Validation("General.Validation", "Number of batches and batch size must be greater than zero.");
        }

        var ids = pickTicketIds.Distinct().ToList();
        List<List<Guid>> chunks;
        // batchSize wins over numberOfBatches: 7 ids with size 3 give chunks of 3, 3 and 1.
        if (batchSize is { } size)
        {
            chunks = ids.Chunk(size).Select(c => c.ToList()).ToList();
        }
        else if (numberOfBatches is { } count)
        {
            // Capping count at the id count, and at least 1, keeps the size positive. 10 ids with
            // 3 batches give ceil(10/3)=4 and chunks 4, 4, 2; 10 ids with 20 batches give size 1
            // and 10 chunks. With no ids, Chunk yields nothing, so an empty list returns without
            // any batch.
            int perBatch = (int)Math.Ceiling(ids.Count / (double)Math.Min(count, Math.Max(ids.Count, 1)));
            chunks = ids.Chunk(Math.Max(perBatch, 1)).Select(c => c.ToList()).ToList();
        }
        else
        {
            // With no option given, all ids go into one batch; an empty list here reaches
            // CreateBatchAsync and fails its empty check.
            chunks = [ids];
        }

        // Only the id-based request carries a device.
        var deviceId = (data as CreatePickTicketBatchWithIds)?.DeviceId;
        var created = new List<Guid>();
        for (int i = 0; i < chunks.Count; i++)
        {
            // The name Pick with three chunks gives Pick-1, Pick-2, Pick-3; a single chunk keeps
            // Pick, and a blank name stays blank for CreateBatchAsync to number.
            string? name = chunks.Count > 1 && !string.IsNullOrWhiteSpace(data.Name) ? $"{data.Name}-{i + 1}" : data.Name;
            var result = await CreateBatchAsync(chunks[i], name, data, deviceId, createdBy).ConfigureAwait(false);
            if (result.IsError)
            {
                return result.Errors;
            }

            created.Add(result.Value);
        }

        return created;
    }

    private async Task<ErrorOr<Guid>> CreateBatchAsync(List<Guid> pickTicketIds, string? name, CreatePickTicketBatchBase data, int? deviceId, string createdBy)
    {
        if (string.IsNullOrWhiteSpace(createdBy))
        {
            return Error.Validation("General.Validation", "Created by cannot be blank.");
        }

        if (pickTicketIds.Count == 0)
        {
            return Error.Validation("General.Validation", "A batch can't be created without pick tickets.");
        }

        var ids = pickTicketIds.Distinct().ToList();
        var tickets = await _db.PickTickets.Where(pt => ids.Contains(pt.Id)).ToListAsync().ConfigureAwait(false);
        if (tickets.Count != ids.Count)
        {
            return Error.NotFound("General.NotFound", "Could not find one or more pick tickets.");
        }

        // Unlike AddPickTicketsToBatchAsync in the batch service, a ticket already on any batch is
        // rejected, even if it is the batch being made.
        var batched = tickets.FirstOrDefault(pt => pt.BatchId != null);
        if (batched is not null)
        {
            return Error.Conflict("General.Conflict", $"Pick ticket {batched.PickTicketNumber} is already on a batch.");
        }

        var completed = tickets.FirstOrDefault(pt => pt.Status == PickTicketStatus.Complete);
        if (completed is not null)
        {
            return Error.Validation("General.Validation", $"Pick ticket {completed.PickTicketNumber} is complete.");
        }

        if (deviceId is { } devId && !await _db.Devices.AnyAsync(d => d.Id == devId).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Could not find device.");
        }

        // The next number is the highest stored BatchNumber plus one, or 1 when no batch exists
        // yet.
        int batchNumber = (await _db.PickTicketBatches.MaxAsync(b => (int?)b.BatchNumber).ConfigureAwait(false) ?? 0) + 1;
        string batchName = string.IsNullOrWhiteSpace(name) ? $"Batch-{batchNumber}" : name;
        // The uniqueness check applies alike to given names and generated Batch-{number} names.
        if (await _db.PickTicketBatches.AnyAsync(b => b.Name == batchName).ConfigureAwait(false))
        {
            return Error.Conflict("General.Conflict", "A batch with the same name already exists.");
        }

        var batch = new PickTicketBatch
        {
            Name = batchName,
            BatchNumber = batchNumber,
            Status = PickTicketBatchStatus.Available,
            Sequence = data.Sequence,
            Notes = data.Notes,
            DeviceId = deviceId
        };
        _db.PickTicketBatches.Add(batch);

        var now = DateTime.UtcNow;
        foreach (var pickTicket in tickets)
        {
            // Setting the navigation instead of BatchId lets the save write the batch and each
            // ticket's link to it together.
            pickTicket.Batch = batch;
            pickTicket.UpdatedBy = createdBy;
            pickTicket.UpdatedDateTime = now;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        // Events are published only after the save succeeds: first one ticket event listing every
        // ticket with its order and batch, then one batch event.
        await _publisher.Publish(new PickTicketStateChangedEvent(
                tickets.Select(pt => new PickTicketStateChange(pt.Id, pt.OrderId, batch.Id)).ToList()))
            .ConfigureAwait(false);
        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batch.Id)).ConfigureAwait(false);

        return batch.Id;
    }
}
