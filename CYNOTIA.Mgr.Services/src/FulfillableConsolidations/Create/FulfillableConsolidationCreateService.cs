using System.Diagnostics.CodeAnalysis;
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.FulfillableConsolidations;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;
using static CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models.FulfillableConsolidationErrors;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;

/// <summary>
/// Service implementation for creating fulfillable consolidations.
/// Extends FulfillableConsolidationServiceBase to reuse common orchestration and lookup logic.
/// </summary>
public class FulfillableConsolidationCreateService : FulfillableConsolidationServiceBase, IFulfillableConsolidationCreateService
{
    private readonly ILogger<FulfillableConsolidationCreateService> _logger;
    private readonly IFulfillableConsolidationService _consolidationService;

    public FulfillableConsolidationCreateService(
        ManagerContext db,
        IPublisher publisher,
        ILogger<FulfillableConsolidationCreateService> logger,
        IFulfillableConsolidationService consolidationService)
        : base(db, publisher)
    {
        _logger = logger;
        _consolidationService = consolidationService;
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(
        CreateFulfillableConsolidationWithIds data,
        CreateFulfillableConsolidationConfig config,
        string createdBy,
        CancellationToken cancellationToken = default)
    {
        return await ProcessCreateAsync(data, config, createdBy, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task<ErrorOr<Guid>> CreateAsync(
        CreateFulfillableConsolidationWithNames data,
        CreateFulfillableConsolidationConfig config,
        string createdBy,
        CancellationToken cancellationToken = default)
    {
        return await ProcessCreateAsync(data, config, createdBy, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Core implementation that validates inputs (resolving any name-based references to IDs),
    /// determines the next consolidation sequence, saves the new consolidation, and attaches
    /// the given PickTickets to it.
    /// </summary>
    private async Task<ErrorOr<Guid>> ProcessCreateAsync(
        CreateFulfillableConsolidationBase data,
        CreateFulfillableConsolidationConfig config,
        string createdBy,
        CancellationToken cancellationToken)
    {
        // Step 1: Parse data into a properly typed union object for easier downstream type matching
        // - This returns a validation error if the data isn't one of the two supported types.
        var parsedData = ParsedCreateData.New(data);
        if (parsedData.IsError) return parsedData.Errors;

        // Step 2: Get pick ticket IDs (either directly or by looking them up by number), and validate we have at least one
        IReadOnlyList<Guid> pickTicketIds;
        if (parsedData.Value.IsNamedData)
        {
            var resolvedIds = await ResolvePickTicketIdsByNumberAsync(parsedData.Value.DataWithNames.PickTicketNumbers, cancellationToken).ConfigureAwait(false);
            if (resolvedIds.IsError) return resolvedIds.Errors;
            pickTicketIds = resolvedIds.Value;
        }
        else
        {
            // Distinct keeps a repeated id from being counted twice against the loaded tickets and
            // from being projected twice; the named path is expected to return distinct ids as
            // well.
            pickTicketIds = parsedData.Value.DataWithIds.PickTicketIds.Distinct().ToList();
        }

        if (pickTicketIds.Count == 0) return FulfillableConsolidationErrors.PickTicketIdsRequired;

        // Step 3: Load the PickTickets and validate all exist
        var pickTickets = await _db.PickTickets
            .AsNoTracking()
            .Where(pt => pickTicketIds.Contains(pt.Id))
            .Select(pt => new { pt.Id, pt.OrderId, pt.PickTicketConsolidationId, pt.Notes })
            .ToListAsync(cancellationToken).ConfigureAwait(false);

        // Ids were de-duplicated earlier, so a count difference means at least one id matched no
        // pick ticket.
        if (pickTickets.Count != pickTicketIds.Count) return FulfillableConsolidationErrors.PickTicketNotFound;

        // Step 4: Validate none of the PickTickets are already attached to a consolidation.
        var alreadyAttached = pickTickets.FirstOrDefault(pt => pt.PickTicketConsolidationId is not null);
        // Only the first attached ticket is reported; the rest are not listed.
        if (alreadyAttached is not null) return FulfillableConsolidationErrors.PickTicketAlreadyAttached(alreadyAttached.Id, alreadyAttached.PickTicketConsolidationId!.Value);

        // Step 5: Verify all PickTickets belong to the same order.
        var orderId = pickTickets[0].OrderId;
        // The first ticket's order is the reference; the error names the first ticket that differs
        // from it.
        var orderMismatch = pickTickets.FirstOrDefault(pt => pt.OrderId != orderId);
        if (orderMismatch is not null) return FulfillableConsolidationErrors.PickTicketOrderMismatch(orderMismatch.Id, orderMismatch.OrderId, orderId);

        // Step 6: Validate the order exists and get its order number and order process packing process ID.
        var orderLookup = await _db.Orders
            .AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => new
            {
                o.Type,
                o.OrderNumber,
                OrderProcessPackingProcessId = _db.FulfillableOrderProcesses.Where(fop => fop.Id == o.OrderProcessId).Select(fop => (Guid?)fop.PackingProcessId).FirstOrDefault()
            })
            .FirstOrDefaultAsync(cancellationToken).ConfigureAwait(false);

        if (orderLookup is null) return FulfillableConsolidationErrors.OrderNotFound;
        // Only fulfillment and wholesale orders may be consolidated.
        if (orderLookup.Type is not (OrderType.SalesOrder or OrderType.TransferOrder)) return FulfillableConsolidationErrors.OrderTypeMismatch(orderLookup.Type);

        // The facility comes from whichever input form was given; its value may be null, which
        // leaves FacilityId unset.
        var facility = await ResolveFacilityAsync(parsedData.Value.IsNamedData ? new(parsedData.Value.DataWithNames.Facility) : new(parsedData.Value.DataWithIds.FacilityId), cancellationToken).ConfigureAwait(false);
        if (facility.IsError) return facility.Errors;

        var packingProcessId = await ResolvePackingProcessIdAsync(orderLookup.OrderProcessPackingProcessId, config, parsedData.Value.DataWithIds, parsedData.Value.DataWithNames).ConfigureAwait(false);
        if (packingProcessId.IsError) return packingProcessId.Errors;

        // Step 7: Start a transaction unless one is already in progress, then determine the next consolidation number for this order.
        var transaction = _db.Database.CurrentTransaction is null
            ? await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false)
            : null;
        try
        {
            // The sequence is read inside the transaction so the number and the insert that uses
            // it belong to the same unit of work.
            var nextSequence = await GetNextConsolidationNumberForOrderAsync(orderId, cancellationToken).ConfigureAwait(false);
            var formattedNumber = PickTicketConsolidationServiceBase.FormatConsolidationNumber(orderLookup.OrderNumber, nextSequence);

            // Step 8: Check for duplicate formatted number to allow for clear error (and if we ever allow for custom sequence-setting)
            // (otherwise people would just get SQL errors about index violations etc)
            var duplicateExists = await _db.PickTicketConsolidations.AnyAsync(c => c.PickTicketConsolidationNumber == formattedNumber, cancellationToken).ConfigureAwait(false);
            if (duplicateExists) return FulfillableConsolidationErrors.DuplicateNumber(formattedNumber);

            // Step 9: Create the consolidation entity and save it to the database.
            var notes = string.Join("; ",
                new[] { data.Notes }
                    .Concat(pickTickets.Select(pt => pt.Notes))
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .Distinct());
            // One timestamp is shared by the consolidation, the history log and every attached
            // ticket so they match exactly.
            var updateDate = DateTime.UtcNow;
            var fulfillableConsolidation = new FulfillableConsolidation
            {
                OrderId = orderId,
                FacilityId = facility.Value?.Id,
                PackingProcessId = packingProcessId.Value,
                ConsolidationNumber = nextSequence,
                PickTicketConsolidationNumber = formattedNumber,
                Status = PickTicketConsolidationStatus.Draft,
                Sequence = data.Sequence,
                Notes = string.IsNullOrWhiteSpace(notes) ? null : notes,
                UpdatedBy = createdBy,
                UpdatedDateTime = updateDate,
                CreatedDateTime = updateDate
            };
            _db.FulfillableConsolidations.Add(fulfillableConsolidation);

            _db.HistoryLogs.Add(new HistoryLog
            {
                Type = HistoryLogRecordType.PickTicketConsolidationCreated,
                OrderNumber = formattedNumber,
                Qty1 = pickTicketIds.Count.ToString(),
                DateTime1 = updateDate,
                RecordDateTime = updateDate,
                Notes = fulfillableConsolidation.Notes,
                User = createdBy
            });

            // Step 10: Attach the PickTickets to the new consolidation and save.
            var pickTicketsToAttach = await _db.PickTickets
                .Where(pt => pickTicketIds.Contains(pt.Id))
                .ToListAsync(cancellationToken).ConfigureAwait(false);

            foreach (var pt in pickTicketsToAttach)
            {
                pt.PickTicketConsolidationId = fulfillableConsolidation.Id;
                pt.UpdatedBy = createdBy;
                pt.UpdatedDateTime = updateDate;
            }

            // One save writes the consolidation, the history log and the pick ticket links
            // together; the consolidation Id is assigned to the tickets before this call, so it
            // must be set by the time the entity is added.
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            // Step 11: Project each attached PickTicket onto the new consolidation.
            foreach (var id in pickTicketIds)
            {
                var projectionResult = await _consolidationService.ProjectFromPickTicketAsync(id, cancellationToken).ConfigureAwait(false);
                // A projection failure returns before commit, so disposing the owned transaction
                // rolls back the saved consolidation, history log and attachments; under an outer
                // transaction the changes stay pending for the caller.
                if (projectionResult.IsError) return projectionResult.Errors;
            }

            if (transaction is not null)
                await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);

            // Step 12: Publish the consolidation created event to allow other services to react.
            await _publisher.Publish(new FulfillableConsolidationCreatedEvent(fulfillableConsolidation.Id), cancellationToken).ConfigureAwait(false);

            return fulfillableConsolidation.Id;
        }
        finally
        {
            // Only dispose the transaction if we created it in this method
            if (transaction is not null) await transaction.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Resolves the packing process ID to use for the new consolidation.
    /// If config is set to inherit from the parent order process, uses that value.
    /// Otherwise, if ID-based data was provided, use its packing process ID.
    /// Otherwise, if a packing process name was provided, resolve it to an ID via lookup.
    /// Otherwise, fall back to the order process packing process ID.
    /// </summary>
    private async Task<ErrorOr<Guid?>> ResolvePackingProcessIdAsync(
        Guid? orderProcessPackingProcessId,
        CreateFulfillableConsolidationConfig config,
        CreateFulfillableConsolidationWithIds? withIdsData,
        CreateFulfillableConsolidationWithNames? withNamesData)
    {
        // Inheritance overrides any packing process given in the request, whether by id or by
        // name.
        if (config.InheritPackingProcessFromParentOrderProcess)
        {
            return orderProcessPackingProcessId;
        }

        // For id-based input the given PackingProcessId is used as is, including null, without
        // falling back to the order process.
        if (withIdsData is not null) 
            return withIdsData.PackingProcessId;


        // A blank or missing name falls back to the order process packing process, which may
        // itself be null.
        if (string.IsNullOrWhiteSpace(withNamesData?.PackingProcess))
            return orderProcessPackingProcessId;

        var name = withNamesData.PackingProcess;
        // If several packing processes share a name, whichever the database returns first is used.
        var packingProcessId = await _db.PackingProcesses
            .Where(pp => pp.Name == name)
            .Select(pp => (Guid?)pp.Id)
            .FirstOrDefaultAsync().ConfigureAwait(false);

        // A named packing process that does not exist is a validation error rather than a silent
        // fallback.
        if (packingProcessId is null) return Error.Validation("General.Validation", $"No packing process named '{name}'.");
        return packingProcessId;
    }

    private class ParsedCreateData
    {
        /// <summary>
        /// Exactly one of DataWithNames and DataWithIds is set, and IsNamedData tells which, so
        /// callers can dereference without null checks.
        /// </summary>
        [MemberNotNullWhen(true, nameof(DataWithNames))]
        [MemberNotNullWhen(false, nameof(DataWithIds))]
        public bool IsNamedData { get; }

        public CreateFulfillableConsolidationWithNames? DataWithNames { get; }
        public CreateFulfillableConsolidationWithIds? DataWithIds { get; }
        private ParsedCreateData() { }

        public ParsedCreateData(CreateFulfillableConsolidationWithNames data)
        {
            IsNamedData = true;
            DataWithNames = data;
            DataWithIds = null;
        }

        public ParsedCreateData(CreateFulfillableConsolidationWithIds data)
        {
            IsNamedData = false;
            DataWithNames = null;
            DataWithIds = data;
        }

        public static ErrorOr<ParsedCreateData> New(CreateFulfillableConsolidationBase data)
        {
            // The named type is tested first, so data matching both types is treated as named.
            if (data is CreateFulfillableConsolidationWithNames namedData)
                return new ParsedCreateData(namedData);
            
            if (data is CreateFulfillableConsolidationWithIds idData)
                return new ParsedCreateData(idData);

            // Any other subtype of the base is rejected before any database work.
            return Error.Validation("General.Validation", "Invalid object type for consolidation creation.");
        }
    }
}
