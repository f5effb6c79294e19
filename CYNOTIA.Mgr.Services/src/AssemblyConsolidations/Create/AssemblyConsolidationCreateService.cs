/*
 * Builds an assembly consolidation from a set of pick tickets that all belong to one work order,
 * and returns the new consolidation's id or an error. Both CreateAsync overloads funnel into
 * ProcessCreateAsync, which uses ParsedCreateData to tell the two payload shapes apart. It then
 * resolves ticket ids and the facility and rejects bad tickets before anything is written. Writes
 * go through a transaction it opens itself, or behind a savepoint when the caller already holds
 * one, and the injected consolidation service then projects each linked ticket.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ExceptionServices;
using ErrorOr;
using LinqKit;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Create.Models;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Create;

/// <summary>
/// Create pipeline for Assembly consolidations.
/// Validates and resolves with untracked queries, then performs all writes in one explicit transaction
/// so the header and the pick ticket FKs commit or roll back together.
/// </summary>
public class AssemblyConsolidationCreateService : AssemblyConsolidationServiceBase, IAssemblyConsolidationCreateService
{
    private readonly ILogger<AssemblyConsolidationCreateService> _logger;
    /// <summary>
    /// Runs the per-ticket projection once the header and ticket links have been saved, inside the
    /// same transaction.
    /// </summary>
    private readonly IAssemblyConsolidationService _consolidationService;

    public AssemblyConsolidationCreateService(
        ManagerContext db,
        IPublisher publisher,
        ILogger<AssemblyConsolidationCreateService> logger,
        IAssemblyConsolidationService consolidationService)
        : base(db, publisher)
    {
        _logger = logger;
        _consolidationService = consolidationService;
    }

    /// <summary>
    /// Caller supplies pick ticket ids and a facility id directly.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(CreateAssemblyConsolidationWithIds data, CreateAssemblyConsolidationConfig config, string createdBy, CancellationToken cancellationToken = default)
        => await ProcessCreateAsync(data, config, createdBy, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Caller supplies pick ticket numbers and a facility name, which are resolved to ids before
    /// validation.
    /// </summary>
    public async Task<ErrorOr<Guid>> CreateAsync(CreateAssemblyConsolidationWithNames data, CreateAssemblyConsolidationConfig config, string createdBy, CancellationToken cancellationToken = default)
        => await ProcessCreateAsync(data, config, createdBy, cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// Every failure before the transaction opens returns early, so a rejected request never
    /// touches the write path.
    /// </summary>
    private async Task<ErrorOr<Guid>> ProcessCreateAsync(CreateAssemblyConsolidationBase data, CreateAssemblyConsolidationConfig config, string createdBy, CancellationToken cancellationToken)
    {
        // Fails only when the payload is neither of the two known subtypes.
        var parsedData = ParsedCreateData.New(data);
        if (parsedData.IsError)
        {
            return (ErrorOr<Guid>)parsedData.Errors;
        }

        IReadOnlyList<Guid> pickTicketIds;
        if (parsedData.Value.IsNamedData)
        {
            // Number lookup is delegated to the base class, and its errors are passed straight
            // back to the caller.
            var resolved = await ResolvePickTicketIdsByNumberAsync(parsedData.Value.DataWithNames.PickTicketNumbers, cancellationToken).ConfigureAwait(false);
            if (resolved.IsError)
            {
                return (ErrorOr<Guid>)resolved.Errors;
            }
            pickTicketIds = resolved.Value;
        }
        else
        {
            // Ids are deduplicated so that repeated ids cannot break the count comparison below;
            // for example, ids A, A and B become A and B.
            pickTicketIds = parsedData.Value.DataWithIds.PickTicketIds.Distinct().ToList();
        }

        // Reached for an empty id list, or for names that resolved to nothing.
        if (pickTicketIds.Count == 0)
        {
            return (ErrorOr<Guid>)AssemblyConsolidationErrors.PickTicketIdsRequired;
        }

        // Only the columns needed for validation and note merging are read here; the ticket
        // entities are loaded again later for tracked updates.
        var pickTickets = await _db.PickTickets
            .AsNoTracking()
            .Where(pt => pickTicketIds.Contains(pt.Id))
            .Select(pt => new { pt.Id, pt.OrderId, pt.PickTicketConsolidationId, pt.Notes })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Any requested id without a matching row shrinks the result; for example, 3 ids with 2
        // rows found gives PickTicketNotFound.
        if (pickTickets.Count != pickTicketIds.Count)
        {
            return (ErrorOr<Guid>)AssemblyConsolidationErrors.PickTicketNotFound;
        }

        // A ticket already linked to any consolidation is rejected, and the error reports the
        // first such ticket found.
        var alreadyAttached = pickTickets.FirstOrDefault(pt => pt.PickTicketConsolidationId.HasValue);
        if (alreadyAttached != null)
        {
            return (ErrorOr<Guid>)AssemblyConsolidationErrors.PickTicketAlreadyAttached(alreadyAttached.Id, alreadyAttached.PickTicketConsolidationId!.Value);
        }

        // Indexing is safe because the count check guarantees at least one row. The first ticket's
        // order serves as the reference that every other ticket must match.
        var orderId = pickTickets[0].OrderId;
        var mismatched = pickTickets.FirstOrDefault(pt => pt.OrderId != orderId);
        if (mismatched != null)
        {
            return (ErrorOr<Guid>)AssemblyConsolidationErrors.PickTicketOrderMismatch(mismatched.Id, mismatched.OrderId, orderId);
        }

        // The consolidation's order must be an Order of type Assembly.
        var order = await _db.Orders
            .AsNoTracking()
            .Where(o => o.Id == orderId)
            .Select(o => new { o.Type, o.OrderNumber })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (order == null)
        {
            return (ErrorOr<Guid>)AssemblyConsolidationErrors.OrderNotFound;
        }
        if (order.Type != OrderType.WorkOrder)
        {
            return (ErrorOr<Guid>)AssemblyConsolidationErrors.OrderTypeMismatch(order.Type);
        }

        // The facility accepts either a name or an id, depending on which payload shape arrived.
        var facilityData = parsedData.Value.IsNamedData
            ? new PickTicketConsolidationServiceBase.NameOrIdData<Guid>(parsedData.Value.DataWithNames.Facility)
            : new PickTicketConsolidationServiceBase.NameOrIdData<Guid>(parsedData.Value.DataWithIds.FacilityId);
        var facility = await ResolveFacilityAsync(facilityData, cancellationToken).ConfigureAwait(false);
        if (facility.IsError)
        {
            return (ErrorOr<Guid>)facility.Errors;
        }

        // A transaction is opened here only when none is active, so nested calls reuse the
        // caller's transaction.
        var ownTransaction = _db.Database.CurrentTransaction == null;
        var transaction = ownTransaction
            ? await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false)
            : null;
        // Inside a caller's transaction, a failure rolls back to this savepoint instead of
        // aborting the whole outer transaction.
        const string savepointName = "AssemblyConsolidationCreate";
        if (!ownTransaction)
        {
            await _db.Database.CurrentTransaction!.CreateSavepointAsync(savepointName, cancellationToken).ConfigureAwait(false);
        }

        // Set only on the paths below: a duplicate number, a projection error, or the new id on
        // success.
        ErrorOr<Guid> result = default;
        // A thrown exception is held here so the transaction can be disposed first and the
        // exception rethrown afterwards.
        Exception? ex = null;

        try
        {
            // The number is computed inside the transaction, and its formatted form combines the
            // order number with this per-order sequence.
            var consolidationNumber = await GetNextConsolidationNumberForOrderAsync(orderId, cancellationToken).ConfigureAwait(false);
            var formattedNumber = PickTicketConsolidationServiceBase.FormatConsolidationNumber(order.OrderNumber, consolidationNumber);

            // A clash with any existing consolidation number ends the attempt with an error and
            // writes nothing.
            var duplicate = await _db.PickTicketConsolidations
                .AnyAsync(c => c.PickTicketConsolidationNumber == formattedNumber, cancellationToken)
                .ConfigureAwait(false);

            if (duplicate)
            {
                result = AssemblyConsolidationErrors.DuplicateNumber(formattedNumber);
            }
            else
            {
                // Merges the request notes with each ticket's notes, dropping blank and repeated
                // entries; for example "Rush", "Rush" and "Fragile" become "Rush; Fragile", and an
                // all-blank set stores an empty string (Notes is a required column).
                var notes = string.Join("; ",
                    new[] { data.Notes }
                        .Concat(pickTickets.Select(pt => pt.Notes))
                        .Where(n => !string.IsNullOrWhiteSpace(n))
                        .Distinct());

                // One timestamp is shared by the header, the history entry and the ticket updates,
                // so all of them carry the same time.
                var now = DateTime.UtcNow;

                // FacilityId is null when the resolved facility value is null.
                var assemblyConsolidation = new Dom.Entities.AssemblyConsolidation
                {
                    OrderId = orderId,
                    FacilityId = facility.Value?.Id,
                    ConsolidationNumber = consolidationNumber,
                    PickTicketConsolidationNumber = formattedNumber,
                    Status = PickTicketConsolidationStatus.Draft,
                    Sequence = data.Sequence,
                    Notes = notes,
                    UpdatedBy = createdBy,
                    UpdatedDateTime = now,
                    CreatedDateTime = now
                };

                _db.AssemblyConsolidations.Add(assemblyConsolidation);

                // The history entry records the formatted number and how many tickets were
                // consolidated, as a string.
                _db.HistoryLogs.Add(new HistoryLog
                {
                    Type = HistoryLogRecordType.PickTicketConsolidationCreated,
                    OrderNumber = formattedNumber,
                    Qty1 = pickTicketIds.Count.ToString(),
                    DateTime1 = now,
                    RecordDateTime = now,
                    Notes = assemblyConsolidation.Notes,
                    User = createdBy
                });

                // Reloaded with tracking so that the link changes are picked up by SaveChanges.
                var attachTickets = await _db.PickTickets.Where(pt => pickTicketIds.Contains(pt.Id)).ToListAsync(cancellationToken).ConfigureAwait(false);
                foreach (var pickTicket in attachTickets)
                {
                    pickTicket.PickTicketConsolidationId = assemblyConsolidation.Id;
                    pickTicket.UpdatedBy = createdBy;
                    pickTicket.UpdatedDateTime = now;
                }

                // A single save writes the header, the history log and the ticket links together.
                await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

                // Projection runs only after the links are saved, and it stops at the first ticket
                // that fails.
                foreach (var pickTicketId in pickTicketIds)
                {
                    var projection = await _consolidationService.ProjectFromPickTicketAsync(pickTicketId, cancellationToken).ConfigureAwait(false);
                    if (projection.IsError)
                    {
                        result = projection.Errors;
                        break;
                    }
                }

                // Commit happens only when every projection succeeded; an error result skips the
                // commit, and disposing an uncommitted transaction (or rolling back to the savepoint
                // in a caller's transaction) undoes the header, history log and ticket links together.
                if (result.IsError && !ownTransaction)
                {
                    await _db.Database.CurrentTransaction!.RollbackToSavepointAsync(savepointName, cancellationToken).ConfigureAwait(false);
                }

                // Commit is needed only for a transaction opened here; inside a caller's
                // transaction, committing stays with the caller.
                if (result.IsError == false)
                {
                    if (transaction != null)
                    {
                        await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
                    }

                    _logger.LogInformation(
                        "Created assembly consolidation {ConsolidationId} ({ConsolidationNumber}) for work order {OrderId} from {PickTicketCount} pick ticket(s).",
                        assemblyConsolidation.Id, formattedNumber, orderId, pickTicketIds.Count);

                    // The id is returned only on the success path, after the commit and the log
                    // entry.
                    result = assemblyConsolidation.Id;
                }
            }
        }
        catch (Exception e)
        {
            // No savepoint rollback happens on this path; disposal and the rethrow below handle
            // cleanup.
            ex = e;
        }

        // Disposal runs on success, error and exception alike; an uncommitted transaction is
        // rolled back at this point.
        if (transaction != null)
        {
            await transaction.DisposeAsync().ConfigureAwait(false);
        }

        if (ex != null)
        {
            // Rethrows with the original stack trace preserved, rather than starting a new trace
            // here.
            ExceptionDispatchInfo.Throw(ex);
        }

        return result;
    }

    /// <summary>
    /// Normalizes the named-vs-ids create payload shapes into one type for the pipeline.
    /// </summary>
    private class ParsedCreateData
    {
        /// <summary>
        /// Blocks construction without a payload, so every instance carries exactly one of the two
        /// shapes.
        /// </summary>
        private ParsedCreateData() { }

        public ParsedCreateData(CreateAssemblyConsolidationWithNames data)
        {
            IsNamedData = true;
            DataWithNames = data;
            DataWithIds = null;
        }

        public ParsedCreateData(CreateAssemblyConsolidationWithIds data)
        {
            IsNamedData = false;
            DataWithNames = null;
            DataWithIds = data;
        }

        /// <summary>
        /// These attributes let callers reach DataWithNames or DataWithIds without null checks,
        /// once IsNamedData has been tested.
        /// </summary>
        [MemberNotNullWhen(true, nameof(DataWithNames))]
        [MemberNotNullWhen(false, nameof(DataWithIds))]
        public bool IsNamedData { get; }

        public CreateAssemblyConsolidationWithNames? DataWithNames { get; }

        public CreateAssemblyConsolidationWithIds? DataWithIds { get; }

        public static ErrorOr<ParsedCreateData> New(CreateAssemblyConsolidationBase data)
        {
            // The subtype match picks the constructor; any other subtype becomes a validation
            // error instead of an exception.
            return data switch
            {
                CreateAssemblyConsolidationWithNames dataWithNames => new ParsedCreateData(dataWithNames),
                CreateAssemblyConsolidationWithIds dataWithIds => new ParsedCreateData(dataWithIds),
                _ => Error.Validation(code: "General.Validation", description: "Invalid object type for consolidation creation.")
            };
        }
    }
}
