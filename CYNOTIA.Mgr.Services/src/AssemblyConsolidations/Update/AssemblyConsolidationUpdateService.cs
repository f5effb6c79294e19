/*
 * Changes which pick tickets belong to an assembly consolidation and updates its facility, notes,
 * cancellation time and audit fields. Both public UpdateAsync overloads hand off to
 * ProcessUpdateAsync. That method first turns the request into pick ticket IDs and an optional
 * facility ID, resolving numbers and a facility name through base-class helpers when the named
 * form is used. It then loads the consolidation and compares its linked tickets with the requested
 * set. If the sets match, it saves only the field changes; otherwise it unlinks and links tickets
 * with bulk updates inside a transaction, then saves the fields. Parsing, resolution, lookup and
 * completed-state failures come back as ErrorOr errors.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Update.Models;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Update;

public class AssemblyConsolidationUpdateService : AssemblyConsolidationServiceBase, IAssemblyConsolidationUpdateService
{
    private readonly ILogger<AssemblyConsolidationUpdateService> _logger;
    private readonly IAssemblyConsolidationService _consolidationService;

    /// <summary>
    /// The database context and publisher go to the base class, which exposes the _db context used
    /// throughout.
    /// </summary>
    public AssemblyConsolidationUpdateService(
        ManagerContext db,
        IPublisher publisher,
        ILogger<AssemblyConsolidationUpdateService> logger,
        IAssemblyConsolidationService consolidationService)
        : base(db, publisher)
    {
        _logger = logger;
        _consolidationService = consolidationService;
    }

    public async Task<ErrorOr<Success>> UpdateAsync(
        Guid consolidationId,
        UpdateAssemblyConsolidationWithIds data,
        UpdateAssemblyConsolidationConfig config,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        return await ProcessUpdateAsync(consolidationId, data, config, updatedBy, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> UpdateAsync(
        Guid consolidationId,
        UpdateAssemblyConsolidationWithNames data,
        UpdateAssemblyConsolidationConfig config,
        string updatedBy,
        CancellationToken cancellationToken = default)
    {
        return await ProcessUpdateAsync(consolidationId, data, config, updatedBy, cancellationToken).ConfigureAwait(false);
    }

    private async Task<ErrorOr<Success>> ProcessUpdateAsync(
        Guid consolidationId,
        UpdateAssemblyConsolidationBase data,
        UpdateAssemblyConsolidationConfig config,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        ParsedUpdateData parsedData;
        IReadOnlyList<Guid> pickTicketIds;
        Guid? facilityId = null;
        Guid resolvedOrderId;

        // Rejects a base-typed request that is neither the named nor the ID form before any
        // database work.
        ErrorOr<ParsedUpdateData> parsedResult = ParsedUpdateData.New(data);
        if (parsedResult.IsError)
            return parsedResult.Errors;
        parsedData = parsedResult.Value;

        // For the named form, any resolution error is returned before the consolidation is loaded,
        // so nothing is changed.
        if (parsedData.IsNamedData)
        {
            // Resolve pick ticket numbers to IDs
            ErrorOr<IReadOnlyList<Guid>> resolveResult = await ResolvePickTicketIdsByNumberAsync(parsedData.DataWithNames.PickTicketNumbers, cancellationToken)
                .ConfigureAwait(false);
            if (resolveResult.IsError)
                return resolveResult.Errors;
            pickTicketIds = resolveResult.Value;

            // Resolve facility number to ID if provided
            if (!string.IsNullOrWhiteSpace(parsedData.DataWithNames.Facility))
            {
                ErrorOr<Facility> facilityResult = await ResolveFacilityAsync(new NameOrIdData<Guid>(parsedData.DataWithNames.Facility), cancellationToken).ConfigureAwait(false);
                if (facilityResult.IsError)
                    return facilityResult.Errors;
                facilityId = facilityResult.Value.Id;
            }
        }
        else
        {
            pickTicketIds = parsedData.DataWithIds.PickTicketIds;
            facilityId = parsedData.DataWithIds.FacilityId;
        }

        // Load consolidation for OrderId lookup and update
        AssemblyConsolidation? consolidation = await _db
            .AssemblyConsolidations
            .Where(c => c.Id == consolidationId)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        // A missing consolidation is logged and returned as NotFound, with nothing changed.
        if (consolidation is null)
        {
            _logger.LogWarning("Assembly consolidation {ConsolidationId} not found", consolidationId);
            return Error.NotFound(
                code: "AssemblyConsolidation.NotFound",
                description: $"Assembly consolidation {consolidationId} not found");
        }

        // This order ID scopes every pick ticket query below, so tickets on other orders are never
        // counted as existing, linked or unlinked.
        resolvedOrderId = consolidation.OrderId;

        // A completed consolidation is rejected with Conflict when the request's Completed flag is
        // false.
        if (consolidation.Status == PickTicketConsolidationStatus.Completed && data.Completed == false)
        {
            return Error.Conflict(
                code: "AssemblyConsolidation.AlreadyCompleted",
                description: "Assembly Consolidation has already been completed and cannot be updated or removed.");
        }

        List<Guid> requestedIds = pickTicketIds.ToList();

        // Load the pick ticket IDs currently linked to this consolidation
        List<Guid> existingIdsForCompare = (await _db
            .PickTickets
            .Where(pt => pt.PickTicketConsolidationId == consolidationId
                      && pt.OrderId == resolvedOrderId)
            .Select(pt => pt.Id)
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false))
            .OrderBy(id => id)
            .ToList();

        // Determine what changed
        HashSet<Guid> existingSet = new HashSet<Guid>(existingIdsForCompare);
        // Duplicate IDs in the request collapse here, so repeating a ticket does not affect the
        // comparison.
        HashSet<Guid> requestedSet = new HashSet<Guid>(requestedIds);

        // Example: linked {A, B} and requested {B, C} give toRemove {A}; the loops below then put
        // C in toAdd.
        List<Guid> toRemove = existingSet.Where(id => !requestedSet.Contains(id)).ToList();

        // If pick ticket IDs haven't changed and there's nothing to remove,
        // skip the transaction entirely — just update the consolidation entity fields.
        bool pickTicketIdsMatch = existingSet.SetEquals(requestedSet);
        // When the sets are equal, no ticket links change, so only the consolidation's own fields
        // are saved and no transaction is opened.
        if (pickTicketIdsMatch && toRemove.Count == 0)
        {
            // Detaching makes the next tracking query build a fresh entity from the database
            // instead of returning the instance already tracked.
            _db.Entry(consolidation).State = EntityState.Detached;
            consolidation = await _db
                .AssemblyConsolidations
                .Where(c => c.Id == consolidationId)
                .FirstAsync(cancellationToken)
                .ConfigureAwait(false);

            // A null request value keeps what is stored, so Facility, Notes and CancelledUtc can
            // be set here but not cleared.
            consolidation.FacilityId = facilityId ?? consolidation.FacilityId;
            consolidation.Notes = data.Notes ?? consolidation.Notes;
            consolidation.CancelledUtc = data.CancelledDateTime ?? consolidation.CancelledUtc;
            consolidation.UpdatedBy = updatedBy;
            consolidation.UpdatedDateTime = DateTime.UtcNow;

            int saveResult = await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            if (saveResult < 0)
            {
                _logger.LogWarning("Failed to save changes for assembly consolidation {ConsolidationId}. Save result: {SaveResult}",
                    consolidationId, saveResult);
                return Error.Failure(
                    code: "AssemblyConsolidation.UpdateFailed",
                    description: $"Failed to save {saveResult} changes for assembly consolidation ID {consolidationId}");
            }

            _logger.LogInformation("Update service updated consolidation {ConsolidationId} (no pick ticket change)", consolidationId);
            return Result.Success;
        }

        // Pick ticket IDs have changed — proceed with the full transaction
        List<Guid> toAdd = new List<Guid>();
        // Each requested ID not linked here becomes a candidate; the filter on the bulk update
        // decides whether it actually links.
        foreach (Guid id in requestedIds)
        {
            if (!existingSet.Contains(id))
                toAdd.Add(id);
        }

        // Also re-link unlinked pick tickets that are in the requested list
        foreach (Guid id in requestedIds)
        {
            // This uses the same condition as the loop above, so a ticket that passes the unlinked
            // check appears in toAdd twice; the Contains filter still matches each row once.
            if (existingSet.Contains(id) == false)
            {
                bool isUnlinked = await _db
                    .PickTickets
                    .Where(pt => pt.Id == id
                              && pt.OrderId == resolvedOrderId
                              && pt.PickTicketConsolidationId == null)
                    .AnyAsync(cancellationToken)
                    .ConfigureAwait(false);

                if (isUnlinked)
                    toAdd.Add(id);
            }
        }

        // Reload the consolidation for later entity use
        consolidation = await _db
            .AssemblyConsolidations
            .Where(c => c.Id == consolidationId)
            .FirstAsync(cancellationToken)
            .ConfigureAwait(false);

        DateTime now = DateTime.UtcNow;

        // Both bulk updates run in this transaction, so the unlinking and linking commit together.
        // ExecuteUpdateAsync writes straight to the database and bypasses the change tracker.
        IDbContextTransaction transaction = await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);

        if (toRemove.Count > 0)
        {
            // Only tickets still linked to this consolidation on this order are unlinked, and each
            // gets the shared timestamp.
            await _db
                .PickTickets
                .Where(pt => toRemove.Contains(pt.Id)
                          && pt.OrderId == resolvedOrderId
                          && pt.PickTicketConsolidationId == consolidationId)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(pt => pt.PickTicketConsolidationId, (Guid?)null)
                    .SetProperty(pt => pt.UpdatedBy, updatedBy)
                    .SetProperty(pt => pt.UpdatedDateTime, now),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        if (toAdd.Count > 0)
        {
            // Only tickets on this order with no consolidation are linked, so a requested ticket
            // already held by another consolidation is left as it is; in the example, C links here
            // if it is free.
            await _db
                .PickTickets
                .Where(pt => toAdd.Contains(pt.Id)
                          && pt.OrderId == resolvedOrderId
                          && pt.PickTicketConsolidationId == null)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(pt => pt.PickTicketConsolidationId, consolidationId)
                    .SetProperty(pt => pt.UpdatedBy, updatedBy)
                    .SetProperty(pt => pt.UpdatedDateTime, now),
                    cancellationToken)
                .ConfigureAwait(false);
        }

        await using (transaction.ConfigureAwait(false))
        {
            // The commit makes both pick ticket changes visible before the consolidation row is
            // re-read and saved.
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
        }

        // Detach the loaded entity so we get a fresh read after the pick ticket updates
        _db.Entry(consolidation).State = EntityState.Detached;

        // The field changes below are saved after the commit, outside the transaction, through the
        // change tracker.
        consolidation = await _db
            .AssemblyConsolidations
            .Where(c => c.Id == consolidationId)
            .FirstAsync(cancellationToken)
            .ConfigureAwait(false);

        consolidation.FacilityId = facilityId ?? consolidation.FacilityId;
        consolidation.Notes = data.Notes ?? consolidation.Notes;
        consolidation.CancelledUtc = data.CancelledDateTime ?? consolidation.CancelledUtc;
        consolidation.UpdatedBy = updatedBy;
        // Uses the same now as the pick ticket updates, so all rows touched by this call share one
        // timestamp.
        consolidation.UpdatedDateTime = now;

        int result = await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        if (result < 0)
        {
            _logger.LogWarning("Failed to save changes for assembly consolidation {ConsolidationId}. Save result: {SaveResult}",
                consolidationId, result);
            return Error.Failure(
                code: "AssemblyConsolidation.UpdateFailed",
                description: $"Failed to save {result} changes for assembly consolidation ID {consolidationId}");
        }

        // These are candidate counts, not the number of rows the bulk updates changed.
        _logger.LogInformation("Update service updated consolidation {ConsolidationId} - added {Added}, removed {Removed}",
            consolidationId, toAdd.Count, toRemove.Count);

        return Result.Success;
    }

    /// <summary>
    /// Discriminated union wrapper for pattern matching against update data type.
    /// </summary>
    private class ParsedUpdateData
    {
        private ParsedUpdateData() { }

        public ParsedUpdateData(UpdateAssemblyConsolidationWithNames data)
        {
            IsNamedData = true;
            DataWithNames = data;
            DataWithIds = null;
        }

        public ParsedUpdateData(UpdateAssemblyConsolidationWithIds data)
        {
            IsNamedData = false;
            DataWithNames = null;
            DataWithIds = data;
        }

        /// <summary>
        /// These attributes let callers read DataWithNames without null checks when IsNamedData is
        /// true, and DataWithIds when it is false.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(true, nameof(DataWithNames))]
        [System.Diagnostics.CodeAnalysis.MemberNotNullWhen(false, nameof(DataWithIds))]
        public bool IsNamedData { get; }
        public UpdateAssemblyConsolidationWithNames? DataWithNames { get; }
        public UpdateAssemblyConsolidationWithIds? DataWithIds { get; }

        /// <summary>
        /// Maps the runtime type to a wrapper; any other subtype, or null, falls to the discard and
        /// yields a Validation error.
        /// </summary>
        public static ErrorOr<ParsedUpdateData> New(UpdateAssemblyConsolidationBase data)
        {
            return data switch
            {
                UpdateAssemblyConsolidationWithNames d => new ParsedUpdateData(d),
                UpdateAssemblyConsolidationWithIds d => new ParsedUpdateData(d),
                _ => Error.Validation("General.Validation", "Invalid object type for consolidation update.")
            };
        }
    }
}
