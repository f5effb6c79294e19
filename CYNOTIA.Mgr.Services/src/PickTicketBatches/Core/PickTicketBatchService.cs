using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.PickTicketBatches.Core.Models;
using CYNOTIA.Mgr.Services.PickTickets.Core;
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;

namespace CYNOTIA.Mgr.Services.PickTicketBatches.Core;

/// <summary>
/// The default pick ticket batch service implementation.
/// </summary>
public partial class PickTicketBatchService : IPickTicketBatchService
{ 
    private readonly ManagerContext _db;
    private readonly IPickTicketService _pickTicketService;
    private readonly FulfillableConsolidations.Core.IFulfillableConsolidationService _fulfillableConsolidationService;
    private readonly IPublisher _publisher;
    private const int _chunkSize = 2000;

    public PickTicketBatchService(ManagerContext db, 
                                  IPickTicketService pickTicketService,
                                  FulfillableConsolidations.Core.IFulfillableConsolidationService fulfillableConsolidationService,
                                  IPublisher publisher)
    {
        _db = db;
        _pickTicketService = pickTicketService;
        _fulfillableConsolidationService = fulfillableConsolidationService;
        _publisher = publisher;
    }
        
    public async Task<ErrorOr<Success>> UpdateAsync(Models.UpdatePickTicketBatch data)
    {
        // Blank or whitespace-only names are rejected before any database access.
        if (string.IsNullOrWhiteSpace(data.Name))
            return Error.Validation("General.Validation",
                "Name can't be blank.");

        var batch = await _db.PickTicketBatches
            .FirstOrDefaultAsync(b => b.Id == data.Id)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find pick ticket batch.");

        // The uniqueness lookup runs only when the name changes, so saving a batch under its own
        // name never conflicts with itself.
        if (batch.Name != data.Name && await _db.PickTicketBatches.AnyAsync(b => b.Name == data.Name).ConfigureAwait(false))
            return Error.Conflict("General.Conflict",
                "A batch with the same name already exists.");

        batch.Name = data.Name;
        // Sequence and Notes are always overwritten, including with null values from the request.
        batch.Sequence = data.Sequence;
        batch.Notes = data.Notes;

        await _db.SaveChangesAsync().ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> RecalculateBatchStatusAsync(Guid batchId, CancellationToken cancellationToken = default)
    {
        return await RecalculateBatchStatusesAsync(new[] { batchId }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> RecalculateBatchStatusesAsync(IEnumerable<Guid> batchIds, CancellationToken cancellationToken = default)
    {
        var errors = new List<Error>();
        var now = DateTime.UtcNow;
        var historyLogs = new List<HistoryLog>();

        foreach (var idChunk in batchIds.Chunk(_chunkSize))
        {
            // Chunked to stay under SQL Server's 2100-parameter limit. Within a chunk, roll up picks.
            var rollups = await BatchRollupsAsync(idChunk, cancellationToken).ConfigureAwait(false);

            // Loading tracked entities lets the status changes below be saved by the single
            // SaveChangesAsync at the end. For example, 4500 ids are processed as chunks of 2000,
            // 2000 and 500.
            var batches = await _db.PickTicketBatches
                .Where(b => idChunk.Contains(b.Id))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            foreach (var batch in batches)
            {
                // The rollup dictionary is built from the same chunk of ids, so every batch loaded
                // here has an entry.
                var rollup = rollups[batch.Id];

                var newStatus = batch.Status;

                // A batch with no pick tickets keeps its current status; it is never forced back
                // to Open.
                if (rollup.Total == 0)
                    continue;

                // The checks below run in priority order. For example, with 3 tickets where 3 are
                // complete the batch is Complete. With 2 on hold and 1 complete, neither "all"
                // rule holds, so it falls to the in-progress, device, cart and open checks.
                bool allPicked = rollup.CompletedCount == rollup.Total;
                bool allOnHold = rollup.OnHoldCount == rollup.Total;

                if (allPicked)
                {
                    newStatus = PickTicketBatchStatus.Complete;
                }
                else if (allOnHold)
                {
                    newStatus = PickTicketBatchStatus.OnHold;
                }
                else if (rollup.InProgressCount > 0)
                {
                    newStatus = PickTicketBatchStatus.InProgress;
                }
                else if (rollup.AnyLineOnDevice)
                {
                    newStatus = PickTicketBatchStatus.Available;
                }
                else if (!string.IsNullOrWhiteSpace(rollup.CartLabel))
                {
                    newStatus = PickTicketBatchStatus.Available;
                }
                else
                {
                    newStatus = PickTicketBatchStatus.Available;
                }

                // History is written only when the status actually changes, and only for Complete,
                // OnHold and Assigned. A move to InProgress, InCart or Open leaves no record.
                if (newStatus != batch.Status)
                {
                    batch.Status = newStatus;

                    if (batch.Status == PickTicketBatchStatus.Complete)
                    {
                        historyLogs.Add(new HistoryLog()
                        {
                            Type = HistoryLogRecordType.BatchComplete,
                            Batch = batch.Name,
                            Device = rollup.LastCompletingDevice,
                            RecordDateTime = now,
                            User = rollup.LastCompletingUser,
                        });
                    }
                    else if (batch.Status == PickTicketBatchStatus.OnHold)
                    {
                        historyLogs.Add(new HistoryLog()
                        {
                            Type = HistoryLogRecordType.PickTicketHold,
                            Batch = batch.Name,
                            RecordDateTime = now,
                            User = "service", // There is no user associated with pick tickets being put on hold from WMS.
                        });
                    }
                    else if (batch.Status == PickTicketBatchStatus.Available && rollup.AnyLineOnDevice)
                    {
                        // The device credited for the assignment is the one on the active line
                        // with the highest id across the batch's tickets. When no line is active,
                        // the device name stays null.
                        var lastDeviceId = await (from pickTicket in _db.PickTickets.AsNoTracking()
                                                  let activeLine = pickTicket.PickTicketLines.FirstOrDefault(p => p.PickActive)
                                                  where pickTicket.BatchId == batch.Id && activeLine != null
                                                  orderby activeLine.Id descending
                                                  select (int?)activeLine.DeviceId)
                                                  .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

                        var deviceName = lastDeviceId == null ? null : 
                                        await _db.Devices.AsNoTracking().Where(d => d.Id == lastDeviceId).Select(d => d.Name).FirstOrDefaultAsync(cancellationToken);

                        historyLogs.Add(new HistoryLog()
                        {
                            Type = HistoryLogRecordType.AssignedBatch,
                            Batch = batch.Name,
                            RecordDateTime = now,
                            User = "service",
                            Device = deviceName,
                        });
                    }
                }

            }
        }

        // Status changes and history from every chunk are saved together in one call. A query that
        // throws in a later chunk therefore leaves nothing from earlier chunks persisted.
        await _db.HistoryLogs.AddRangeAsync(historyLogs).ConfigureAwait(false);
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return Result.Success;
    }

    // Rolled-up picking outcomes for a set of batches, keyed by batch id. The latest
    // completion on a line wins the "last completing" attribution.
    private sealed class BatchRollup
    {
        public Guid BatchId { get; set; }
        public int Total { get; set; }
        public int CompletedCount { get; set; }
        public int OnHoldCount { get; set; }
        public int InProgressCount { get; set; }
        public bool AnyLineOnDevice { get; set; }
        public string? CartLabel { get; set; }
        public string? LastCompletingDevice { get; set; }
        public string? LastCompletingUser { get; set; }
    }

    /// <summary>
    /// Rolls up the batches' ticket counts, device use, cart label and last completion in one
    /// query. Ids with no matching batch get no entry.
    /// </summary>
    private async Task<Dictionary<Guid, BatchRollup>> BatchRollupsAsync(IReadOnlyCollection<Guid> batchIds, CancellationToken cancellationToken)
    {
        // Ties on completion time are broken by the higher line id, so the device and user come
        // from the same line.
        var aggregates = await _db.PickTicketBatches
            .Where(b => batchIds.Contains(b.Id))
            .Select(b => new BatchRollup
            {
                BatchId = b.Id,
                Total = b.PickTickets.Count,
                CompletedCount = b.PickTickets.Count(pt => pt.Status == PickTicketStatus.Complete),
                OnHoldCount = b.PickTickets.Count(pt => pt.Status == PickTicketStatus.OnHold),
                InProgressCount = b.PickTickets.Count(pt => pt.Status == PickTicketStatus.InProgress),
                AnyLineOnDevice = b.PickTickets.Any(pt => pt.PickTicketLines.Any(ptl => ptl.DeviceId != null)),
                CartLabel = b.Cart == null ? null : b.Cart.Label,
                LastCompletingDevice = b.PickTickets.SelectMany(pt => pt.PickTicketLines)
                    .Where(ptl => ptl.PickingCompletedUtc != null)
                    .OrderByDescending(ptl => ptl.PickingCompletedUtc)
                    .ThenByDescending(ptl => ptl.Id)
                    .Select(ptl => ptl.Device == null ? null : ptl.Device.Name)
                    .FirstOrDefault(),
                LastCompletingUser = b.PickTickets.SelectMany(pt => pt.PickTicketLines)
                    .Where(ptl => ptl.PickingCompletedUtc != null)
                    .OrderByDescending(ptl => ptl.PickingCompletedUtc)
                    .ThenByDescending(ptl => ptl.Id)
                    .Select(ptl => ptl.PickedBy)
                    .FirstOrDefault(),
            })
            .ToDictionaryAsync(r => r.BatchId, cancellationToken)
            .ConfigureAwait(false);

        return aggregates;
    }

    public async Task<IEnumerable<OpenPickTicketBatchCompartment>> GetOpenBatchCompartmentsAsync()
    {
        // For each batch that is not complete, lists the compartments of its tickets' cart types
        // that no ticket in the batch occupies. Distinct collapses repeats when several tickets
        // share a cart type.
        var results = await _db.PickTicketBatches
            .Include(b => b.PickTickets)
            .ThenInclude(pt => pt.CartType)
            .ThenInclude(ct => ct.CartCompartments)
            .Include(b => b.PickTickets)
            .ThenInclude(pt => pt.CartCompartment)
            .Where(b => b.Status != PickTicketBatchStatus.Complete)
            .Select(b => new
            {
                Batch = b,
                CartTypeIds = b.PickTickets.Where(pt => pt.CartType != null).Select(pt => pt.CartType.Id).Distinct(),
                UsedCompartmentIds = b.PickTickets.Where(pt => pt.CartCompartment != null).Select(pt => pt.CartCompartment.Id).Distinct()
            })
            .SelectMany(r => r.Batch.PickTickets
                .Where(pt => pt.CartType != null)
                .SelectMany(pt => pt.CartType.CartCompartments)
                .Where(cc => !r.UsedCompartmentIds.Contains(cc.Id))
                .Distinct()
                .Select(cc => new OpenPickTicketBatchCompartment()
                {
                    Id = cc.Id,
                    CompartmentName = cc.CompartmentName ?? string.Empty,
                    RowIdx = cc.RowIdx,
                    ColIdx = cc.ColIdx,
                    Sequence = cc.Sequence,
                    CartTypeId = cc.CartTypeId,
                    CartTypeName = cc.CartType.Name,
                    BatchId = r.Batch.Id,
                    BatchName = r.Batch.Name
                }))
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        return results;
    }

    // Cart-compartment form, written against cart fields and processors that exist nowhere; the built one is in PickTicketBatchService.Members.cs.
#if CART_COMPARTMENT_BATCHING
    public async Task<ErrorOr<Success>> AddPickTicketsToBatchAsync(Guid batchId, IEnumerable<Guid> pickTicketIds)
    {
        var batch = await _db.PickTicketBatches
            .Include(o => o.PickTickets)
            .ThenInclude(o => o.CartType)
            .Include(b => b.Cart)
            .FirstOrDefaultAsync(o => o.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");


        // Materialized once so the same ids feed both the queries and the loops below.
        var requestedPickTicketIds = pickTicketIds.ToArray();
        // Only pull the compartment ids that are already occupied on this batch.
        var occupiedCompartmentIds = await _db.PickTickets
            .Where(pt => pt.BatchId == batchId && pt.CartCompartmentId != null)
            .Select(pt => pt.CartCompartmentId)
            .ToHashSetAsync()
            .ConfigureAwait(false);

        var availableCartCompartments = await _db.PickTickets
            .Where(pt => requestedPickTicketIds.Contains(pt.Id) && pt.CartType != null)
            .SelectMany(pt => pt.CartType.CartCompartments)
            .Where(cc => !occupiedCompartmentIds.Contains(cc.Id))
            .Distinct()
            .ToArrayAsync()
            .ConfigureAwait(false);

        // The request is rejected before any ticket is touched when no compartment is free.
        if (availableCartCompartments.Length == 0)
            return Error.Validation($"General.Validation", $"There are no cart compartments available for allocation on batch {batch.Name}");

        // Every requested id is expected to exist; the lookup indexer below throws
        // KeyNotFoundException for an id that does not.
        var pickTicketLookup = await _db.PickTickets.Where(o => requestedPickTicketIds.Contains(o.Id)).ToDictionaryAsync(o => o.Id, o => o);
        var processors = await _db.PickTicketCompleteProcessors.ToListAsync().ConfigureAwait(false);

        int availableIdx = 0;
        var errors = new List<Error>();
        var now = DateTime.UtcNow;
        var historyLogs = new List<HistoryLog>();

        // This path handles the case of exactly one free compartment per requested ticket on a
        // batch that already has a cart.
        if (availableCartCompartments.Length == requestedPickTicketIds.Length && batch.Cart is not null)
        {
            foreach (var ptId in requestedPickTicketIds)
            {
                var pickTicket = pickTicketLookup[ptId];
                var cartCompartment = availableCartCompartments[availableIdx];

                var tryAssignResult = await _pickTicketService.AssignToCartCompartmentAsync(pickTicket.Id, batch.CartId.Value, cartCompartment.Id).ConfigureAwait(false);

                if (tryAssignResult.IsError)
                {
                    errors.AddRange(tryAssignResult.Errors);
                }
                else
                {
                    historyLogs.Add(new HistoryLog()
                    {
                        Type = HistoryLogRecordType.AssignedCompartment,
                        Batch = batch.Name,
                        Cart = batch.Cart?.Label,
                        Compartment = cartCompartment.CompartmentName,
                        OrderNumber = pickTicket.PickTicketNumber,
                        RecordDateTime = now,
                        DateTime1 = now,
                        User = pickTicket.AssignedToCartBy
                    });

                    // The index advances only on success, so a compartment whose assignment failed
                    // is offered to the next ticket.
                    availableIdx++;
                }

                // Sets the batch on the tracked ticket and runs the processor configured for
                // CompleteAssignToBatch, if one has a service name.
                if (pickTicketLookup.TryGetValue(ptId, out var pt))
                {
                    pt.BatchId = batchId;

                    var processedRequest = new CompletePickTicketProcessorRequest
                    {
                        Operation = CompletePickTicketOperation.CompleteAssignToBatch,
                        PickTicket = pt,
                        PickTicketLines = pt.PickTicketLines
                    };

                    // Only the first processor matching the operation is used.
                    var processor = processors.FirstOrDefault(p => p.PickTicketOperation == processedRequest.Operation);

                    if (processor?.Service is not null)
                    {
                        var serviceOperationResult = await _pickTicketService.ExecuteProcessorAsync($"{processor.Service}", processedRequest).ConfigureAwait(false);

                        if (serviceOperationResult.IsError)
                        {
                            errors.AddRange(serviceOperationResult.Errors);
                            continue;
                        }
                    }
                }
            }

            await _db.HistoryLogs.AddRangeAsync(historyLogs).ConfigureAwait(false);
            await _db.SaveChangesAsync().ConfigureAwait(false);

            return errors.Count == 0 ? Result.Success : errors;
        }

        foreach (var ptId in requestedPickTicketIds)
        {
            var pickTicket = pickTicketLookup[ptId];

            // Each temporary cart type on a ticket gets its own batch assignment and consumes one
            // compartment.
            foreach (var tempCartType in pickTicket.TempCartTypes)
            {
                if (availableIdx >= availableCartCompartments.Length)
                {
                    errors.Add(Error.Validation("General.Validation", $"There are no cart compartments available for allocation on batch {batch.Name}"));
                    break;
                }

                var result = await _pickTicketService.AssignToBatchAsync(pickTicket.Id, batchId);

                if (result.IsError)
                {
                    errors.AddRange(result.Errors);
                    continue;
                }

                // availableIdx moves forward only after a successful assignment, so compartments
                // are handed out in array order.
                var cartCompartment = availableCartCompartments[availableIdx];
                var tryAssignResult = await _pickTicketService.AssignToCartCompartmentAsync(pickTicket.Id, batch.CartId.Value, cartCompartment.Id).ConfigureAwait(false);

                if (tryAssignResult.IsError)
                {
                    errors.AddRange(tryAssignResult.Errors);
                    continue;
                }

                historyLogs.Add(new HistoryLog()
                {
                    Type = HistoryLogRecordType.AssignedCompartment,
                    Batch = batch.Name,
                    Cart = batch.Cart?.Label,
                    Compartment = cartCompartment.CompartmentName,
                    OrderNumber = pickTicket.PickTicketNumber,
                    RecordDateTime = now,
                    DateTime1 = now,
                    User = pickTicket.AssignedToCartBy
                });

                availableIdx++;
            }
        }

        await _db.HistoryLogs.AddRangeAsync(historyLogs).ConfigureAwait(false);
        await _db.SaveChangesAsync().ConfigureAwait(false);

        return errors.Count == 0 ? Result.Success : errors;
    }
#endif

    public async Task<ErrorOr<Success>> HoldPickTicketsAsync(Guid batchId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation",
                "User associated with the operation can't be blank.");

        var batch = await _db.PickTicketBatches
            .Include(o => o.PickTickets)
            .FirstOrDefaultAsync(o => o.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        var errors = new List<Error>();

        // Tickets already on hold are skipped, so repeating the call does not hold them twice.
        foreach (var pickTicketId in batch.PickTickets.Where(pt => pt.Status != PickTicketStatus.OnHold).Select(pt => pt.Id))
        {
            var putOnHoldResult = await _pickTicketService.HoldAsync(pickTicketId, updatedBy).ConfigureAwait(false);

            if (putOnHoldResult.IsError)
            {
                errors.AddRange(putOnHoldResult.Errors);
            }
        }

        // The state-change event is published only when every ticket was held without error.
        if (errors.Count > 0)
        {
            return errors;
        }

        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batch.Id)).ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> ReleasePickTicketsAsync(Guid batchId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation",
                "User associated with the operation can't be blank.");

        // Read without tracking, because the ticket service performs the releases.
        var batch = await _db.PickTicketBatches
            .AsNoTracking()
            .Include(o => o.PickTickets)
            .FirstOrDefaultAsync(o => o.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        var errors = new List<Error>();

        // Only tickets currently on hold are released; all others are left unchanged.
        foreach (var pickTicketId in batch.PickTickets.Where(pt => pt.Status == PickTicketStatus.OnHold).Select(pt => pt.Id))
        {
            var releaseResult = await _pickTicketService.ReleaseAsync(pickTicketId, updatedBy).ConfigureAwait(false);

            if (releaseResult.IsError)
            {
                errors.AddRange(releaseResult.Errors);
            }
        }

        return errors.Count == 0 ? Result.Success : errors;
    }

    public async Task<ErrorOr<Success>> AssignPickTicketsToDeviceAsync(Guid batchId, int deviceId)
    {
        var batch = await _db.PickTicketBatches
            .Include(b => b.PickTickets).ThenInclude(pt => pt.PickTicketLines)
            .FirstOrDefaultAsync(b => b.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        // Only the device's existence is checked here; the device entity itself is not loaded.
        var device = await _db.Devices.AnyAsync(b => b.Id == deviceId).ConfigureAwait(false);

        if (!device)
            return Error.NotFound("General.NotFound",
                "Could not find device.");

        // Preconditions: the batch must not be complete, and no line of any of its tickets may
        // currently be active on a device.
        if (batch.Status == PickTicketBatchStatus.Complete)
        {
            return Error.Validation("General.Validation", "Cannot assign device to a batch that is complete.");
        }

        if (batch.PickTickets.Any(o => o.PickTicketLines.Any(l => l.PickActive)))
        {
            return Error.Validation("General.Validation", "Cannot assign device because there are pick tickets active on a device.");
        }

        // Every line of every ticket in the batch is pointed at the same device.
        foreach (var pickTicketLine in batch.PickTickets.SelectMany(pt => pt.PickTicketLines))
        {
            pickTicketLine.DeviceId = deviceId;
        }

        await _db.SaveChangesAsync().ConfigureAwait(false);

        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchId)).ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> ResetPicksAsync(Guid batchId, string updatedBy, bool resetPacks = false)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation",
                "User associated with the operation can't be blank.");

        var batch = await _db.PickTicketBatches
            .Include(o => o.PickTickets)
            .FirstOrDefaultAsync(b => b.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        var errors = new List<Error>();

        // Each ticket is reset even after an earlier one fails, so that all errors are collected.
        foreach (var pt in batch.PickTickets)
        {
            var resetResult = await _pickTicketService.ResetPicksAsync(pt.Id, updatedBy, resetPacks).ConfigureAwait(false);

            if (resetResult.IsError)
            {
                errors.AddRange(resetResult.Errors);
            }
        }

        if (errors.Count > 0)
        {
            return errors;
        }

        // The cart is detached only when every ticket reset succeeded; on any error the batch
        // keeps its cart.
        batch.CartId = null;
        batch.Cart = null;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchId)).ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid batchId, string updatedBy, bool removeFromPacking = false)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation",
                "User associated with the operation can't be blank.");

        var batch = await _db.PickTicketBatches
            .Include(b => b.PickTickets)
            .FirstOrDefaultAsync(b => b.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        var now = DateTime.UtcNow;

        var clearHistories = new List<HistoryLog>();
        var errors = new List<Error>();

        foreach (var pickTicket in batch.PickTickets)
        {
            // Every ticket is attempted, and a Reset history entry is queued only for tickets that
            // were removed successfully.
            var removeResult = await _pickTicketService.RemoveFromDeviceAsync(pickTicket.Id, true).ConfigureAwait(false);

            if (removeResult.IsError)
            {
                errors.AddRange(removeResult.Errors);
            }
            else
            {
                clearHistories.Add(new HistoryLog()
                {
                    Type = HistoryLogRecordType.ClearActiveFlag,
                    Batch = batch.Name,
                    OrderNumber = pickTicket.PickTicketNumber,
                    DateTime1 = now,
                    RecordDateTime = now,
                    User = updatedBy
                });
            }
        }

        // If any ticket failed, no history is written and packing is left untouched.
        if (errors.Count > 0)
        {
            return errors;
        }

        // Collects the distinct consolidations that hold any line from this batch, so each one is
        // removed from its device only once.
        if (removeFromPacking)
        {
            var consolidationIds = await _db.FulfillableConsolidationLines
                .Where(l => l.PickTicketLine.PickTicket.BatchId == batchId)
                .Select(l => l.ConsolidationId)
                .Distinct()
                .ToListAsync().ConfigureAwait(false);

            foreach (var id in consolidationIds)
            {
                var removeFromDeviceResult = await _fulfillableConsolidationService.RemoveFromDeviceAsync(id).ConfigureAwait(false);

                if (removeFromDeviceResult.IsError)
                {
                    errors.AddRange(removeFromDeviceResult.Errors);
                }
            }

            if (errors.Count > 0)
            {
                return errors;
            }
        }
        
        // History and changes are saved, and the event is published, only after every removal step
        // has succeeded.
        _db.HistoryLogs.AddRange(clearHistories);
        await _db.SaveChangesAsync().ConfigureAwait(false);
        await _publisher.Publish(new PickTicketBatchStateChangedEvent(batchId)).ConfigureAwait(false);

        return Result.Success;
    }

    public async Task<ErrorOr<Success>> RemoveFromCartAsync(Guid batchId, string updatedBy)
    {
        if (string.IsNullOrWhiteSpace(updatedBy))
            return Error.Validation("General.Validation",
                "User associated with the operation can't be blank.");

        var batch = await _db.PickTicketBatches
            .Include(pt => pt.PickTickets)
            .ThenInclude(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.Picks)
            .FirstOrDefaultAsync(b => b.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
            return Error.NotFound("General.NotFound",
                "Could not find batch.");

        // Removal from the cart requires that the batch is not complete, that no line is active,
        // and that no line has any picks.
        if (batch.Status == PickTicketBatchStatus.Complete)
        {
            return Error.Validation("General.Validation", "Cannot remove from cart for a batch that is complete.");
        }

        if (batch.PickTickets.Any(o => o.PickTicketLines.Any(l => l.PickActive)))
        {
            return Error.Validation("General.Validation", "Cannot remove from cart because there are pick tickets active on a device.");
        }

        if (batch.PickTickets.Any(o => o.PickTicketLines.Any(l => l.Picks.Count > 0)))
        {
            return Error.Validation("General.Validation", "Cannot remove from cart because there are lines that have picks against them already.");
        }

        // The cart link is cleared on every line as well as on the batch, so neither side still
        // points at the cart.
        foreach (var pickTicketLine in batch.PickTickets.SelectMany(pt => pt.PickTicketLines))
        {
            pickTicketLine.CurrentCartId = null;
            pickTicketLine.CurrentCart = null;
        }

        batch.CartId = null;
        batch.Cart = null;

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(string batchName)
    {
        // The cast to Guid? makes a missing name come back as null rather than an empty Guid.
        var ptb = await _db.PickTicketBatches.Where(b => b.Name == batchName).Select(ptb => (Guid?)ptb.Id).FirstOrDefaultAsync().ConfigureAwait(false);

        if (!ptb.HasValue)
        {
            return Error.NotFound("General.NotFound",
                $"Could not find batch with name '{batchName}'.");
        }

        return await DeleteAsync(ptb.Value).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid batchId)
    {
        var batch = await _db.PickTicketBatches
            .Include(pt => pt.PickTickets)
            .ThenInclude(pt => pt.PickTicketLines)
            .ThenInclude(ptl => ptl.Picks)
            .FirstOrDefaultAsync(b => b.Id == batchId)
            .ConfigureAwait(false);

        if (batch is null)
        {
            return Error.NotFound("General.NotFound",
                "Could not find batch to delete.");
        }

        // Deletion is refused while any line is active on a device or already has picks.
        if (batch.PickTickets.Any(pt => pt.PickTicketLines.Any(ptl => ptl.PickActive)))
        {
            return Error.Validation("General.Validation", "Could not delete batch because there are lines that are active on a device.");
        }

        if (batch.PickTickets.Any(pt => pt.PickTicketLines.Any(ptl => ptl.Picks.Count > 0)))
        {
            return Error.Validation("General.Validation", "Could not delete batch because there are lines that have picks against them already.");
        }

        // Tickets are detached from the batch before it is removed, so they outlive the deleted
        // batch.
        foreach (var pickTicket in batch.PickTickets)
        {
            pickTicket.BatchId = null;
        }

        _db.PickTicketBatches.Remove(batch);

        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }
}
