/*
 * Maintains assembly-type pick ticket consolidations: attaching pick tickets to them, projecting
 * each attached ticket's picks into consolidation lines, deriving each consolidation's status from
 * line quantities against consumptions, clearing device bindings and deleting consolidations.
 * Attaching only sets the ticket's consolidation key, and projection later reads that key to build
 * lines. Projection upserts one line per picked lot, drops stale lines that have no consumptions,
 * and publishes a state-changed event only when something changed. Status recalculation sums
 * expected and consumed quantities per consolidation and writes changed statuses with set-based
 * updates. Rule failures come back as ErrorOr errors built from AssemblyConsolidationErrors.
 */
using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;

/// <summary>
/// The database context and publisher come from the base class as _db and _publisher; this class
/// adds only a logger.
/// </summary>
public class AssemblyConsolidationService : AssemblyConsolidationServiceBase, IAssemblyConsolidationService
{
    private readonly ILogger<AssemblyConsolidationService> _logger;

    public AssemblyConsolidationService(
        ManagerContext db,
        IPublisher publisher,
        ILogger<AssemblyConsolidationService> logger)
        : base(db, publisher)
    {
        _logger = logger;
    }


    // Attach a pick ticket to an open assembly consolidation.
    public async Task<ErrorOr<Success>> AttachPickTicketAsync(Guid consolidationId, Guid pickTicketId, CancellationToken cancellationToken = default)
    {
        // Reads only type and status, untracked, because the consolidation row itself is never
        // modified here.
        var target = await _db.PickTicketConsolidations
            .AsNoTracking()
            .Where(c => c.Id == consolidationId)
            .Select(c => new { c.Type, c.Status })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (target == null) return AssemblyConsolidationErrors.NotFound;
        if (target.Type != PickTicketConsolidationType.Assembly) return AssemblyConsolidationErrors.WrongConsolidationType;
        // Completed and Cancelled consolidations accept no new tickets; any other status passes.
        if (target.Status is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
            return AssemblyConsolidationErrors.ConsolidationTerminal(consolidationId, target.Status);

        // Loaded tracked, unlike the consolidation, so the key change below is saved by
        // SaveChangesAsync.
        var pickTicket = await _db.PickTickets
            .Where(pt => pt.Id == pickTicketId)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (pickTicket == null) return AssemblyConsolidationErrors.PickTicketNotFound;
        // A ticket may belong to only one consolidation; moving it requires it to be detached
        // first.
        if (pickTicket.PickTicketConsolidationId.HasValue &&
            pickTicket.PickTicketConsolidationId.Value != consolidationId)
        {
            return AssemblyConsolidationErrors.PickTicketAlreadyAttached(pickTicketId, pickTicket.PickTicketConsolidationId.Value);
        }

        // Re-attaching to the same consolidation succeeds without writing or logging, so repeated
        // calls are harmless.
        if (pickTicket.PickTicketConsolidationId == consolidationId) return Result.Success;

        // Only the foreign key changes; no consolidation lines are created until
        // ProjectFromPickTicketAsync runs for this ticket.
        pickTicket.PickTicketConsolidationId = consolidationId;
        pickTicket.UpdatedDateTime = DateTime.UtcNow;

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        _logger.LogInformation(
            "Attached pick ticket {PickTicketId} to assembly consolidation {ConsolidationId}.",
            pickTicketId, consolidationId);

        return Result.Success;
    }


    // Idempotent projection of a pick ticket's picks into the lines of the
    // assembly consolidation it is attached to.
    public async Task<ErrorOr<ProjectFromPickTicketResult>> ProjectFromPickTicketAsync(Guid pickTicketId, CancellationToken cancellationToken = default)
    {
        // One untracked query fetches the ticket's consolidation key together with that
        // consolidation's type and status, so no second lookup is needed for the checks below.
        var pickTicket = await _db.PickTickets
            .AsNoTracking()
            .Where(pt => pt.Id == pickTicketId)
            .Select(pt => new
            {
                Found = true,
                pt.PickTicketConsolidationId,
                ConsolidationType = pt.PickTicketConsolidation != null ? (PickTicketConsolidationType?)pt.PickTicketConsolidation.Type : null,
                ConsolidationStatus = pt.PickTicketConsolidation != null ? (PickTicketConsolidationStatus?)pt.PickTicketConsolidation.Status : null
            })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (pickTicket == null) return AssemblyConsolidationErrors.PickTicketNotFound;
        // An unattached ticket is not an error: the result is marked Skipped and nothing is read
        // or written.
        if (!pickTicket.PickTicketConsolidationId.HasValue)
        {
            return new ProjectFromPickTicketResult { Skipped = true };
        }
        if (pickTicket.ConsolidationType != PickTicketConsolidationType.Assembly)
        {
            return AssemblyConsolidationErrors.WrongConsolidationType;
        }
        if (pickTicket.ConsolidationStatus is PickTicketConsolidationStatus.Completed or PickTicketConsolidationStatus.Cancelled)
        {
            return AssemblyConsolidationErrors.ConsolidationTerminal(pickTicket.PickTicketConsolidationId.Value, pickTicket.ConsolidationStatus.Value);
        }

        var consolidationId = pickTicket.PickTicketConsolidationId.Value;

        // Zero-quantity picks are filtered in the query; negative quantities still arrive and
        // count toward each lot's sum.
        var pickLines = await _db.PickTicketLines
            .AsNoTracking()
            .Where(ptl => ptl.PickTicketId == pickTicketId)
            .Select(ptl => new
            {
                PickTicketLineId = ptl.Id,
                ptl.LineNumber,
                ptl.ItemMasterId,
                ptl.LotId,
                ptl.SerialId,
                ptl.BgColor,
                ptl.FgColor,
                ptl.CurrentCartId,
                ptl.PreviousCartId,
                Picks = ptl.Picks
                    .Where(p => p.Quantity != 0)
                    .Select(p => new { p.LotId, p.SerialId, p.Quantity })
                    .ToList()
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // One row per picked lot on each pick ticket line rather than per pick row,
        // so a line picked from multiple lots produces one assembly line per lot.
        var projectedLines = pickLines
            .SelectMany(ptl => ptl.Picks
                .GroupBy(p => p.LotId)
                .Select(g =>
                {
                    // If every pick in the lot shares one serial (including all null), that serial
                    // is used; otherwise the ticket line's own serial is the fallback. For
                    // example, picks with serials 5 and 5 give 5, while 5 and 7 give the line's
                    // serial.
                    var serialIds = g.Select(p => p.SerialId).Distinct().ToList();
                    return new PickTicketLineProjection
                    {
                        PickTicketLineId = ptl.PickTicketLineId,
                        LineNumber = ptl.LineNumber,
                        ItemMasterId = ptl.ItemMasterId,
                        LotId = g.Key,
                        SerialId = serialIds.Count == 1 ? serialIds[0] : ptl.SerialId,
                        BgColor = ptl.BgColor,
                        FgColor = ptl.FgColor,
                        PickedQuantity = g.Sum(p => p.Quantity),
                        CurrentCartId = ptl.CurrentCartId,
                        PreviousCartId = ptl.PreviousCartId
                    };
                }))
            .Where(l => l.PickedQuantity > 0)
            .ToList();

        // With no positive lots nothing is loaded, changed or published.
        if (projectedLines.Count == 0)
        {
            return new ProjectFromPickTicketResult
            {
                Skipped = false,
                LinesAdded = 0,
                LinesUpdated = 0,
                ConsolidationId = consolidationId
            };
        }

        // Existing lines are loaded only for pick ticket lines that still have a positive lot, so
        // lines belonging to other pick ticket lines are neither matched nor removed in this run.
        var ptLineIds = projectedLines.Select(l => l.PickTicketLineId).Distinct().ToList();

        // Loaded tracked with their consumptions so updates and removals below are saved and the
        // consumption check needs no extra query.
        var existingLines = await _db.AssemblyConsolidationLines
            .Include(cl => cl.Consumptions)
            .Where(cl => cl.ConsolidationId == consolidationId && ptLineIds.Contains(cl.PickTicketLineId))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Keyed by pick ticket line and lot, where a null lot is its own key; if two existing
        // lines share a key, TryAdd keeps the first and the others stay unmatched.
        var lookup = new Dictionary<(Guid PickTicketLineId, int? LotId), AssemblyConsolidationLine>();
        foreach (var existing in existingLines)
        {
            lookup.TryAdd((existing.PickTicketLineId, existing.LotId), existing);
        }

        var now = DateTime.UtcNow;
        int added = 0, updated = 0, removed = 0;
        var matchedLineIds = new HashSet<Guid>();

        foreach (var projected in projectedLines)
        {
            if (lookup.TryGetValue((projected.PickTicketLineId, projected.LotId), out var existingLine))
            {
                matchedLineIds.Add(existingLine.Id);
                // Only quantity and cart positions are compared and refreshed; serial, colours and
                // line number of an existing line keep their original values.
                if (existingLine.Quantity != projected.PickedQuantity ||
                    existingLine.CurrentCartId != projected.CurrentCartId ||
                    existingLine.PreviousCartId != projected.PreviousCartId)
                {
                    existingLine.Quantity = projected.PickedQuantity;
                    existingLine.CurrentCartId = projected.CurrentCartId;
                    existingLine.PreviousCartId = projected.PreviousCartId;
                    existingLine.UpdatedBy = "SYSTEM";
                    existingLine.UpdatedDateTime = now;
                    updated++;
                }
            }
            else
            {
                // New lines are added to the context and written in the single SaveChangesAsync
                // below, together with updates and removals.
                var newLine = new AssemblyConsolidationLine
                {
                    ConsolidationId = consolidationId,
                    PickTicketLineId = projected.PickTicketLineId,
                    LineNumber = projected.LineNumber,
                    Quantity = projected.PickedQuantity,
                    ItemMasterId = projected.ItemMasterId,
                    LotId = projected.LotId,
                    SerialId = projected.SerialId,
                    // Notes and the colours are required columns; a ticket line without colours
                    // gives empty ones.
                    Notes = string.Empty,
                    BgColor = projected.BgColor ?? string.Empty,
                    FgColor = projected.FgColor ?? string.Empty,
                    CurrentCartId = projected.CurrentCartId,
                    PreviousCartId = projected.PreviousCartId,
                    UpdatedBy = "SYSTEM",
                    UpdatedDateTime = now,
                    CreatedDateTime = now
                };
                _db.AssemblyConsolidationLines.Add(newLine);
                added++;
            }
        }

        // Only remove lines the projection no longer produces when nothing
        // downstream depends on them; lines with consumptions are left in place.
        foreach (var existing in existingLines)
        {
            if (matchedLineIds.Contains(existing.Id)) continue;
            // Lines with consumptions are never deleted here, even when their lot no longer
            // appears in the picks.
            if (existing.Consumptions.Count > 0)
            {
                _logger.LogWarning(
                    "Assembly consolidation line {LineId} (pick ticket line {PickTicketLineId}) no longer matches a picked lot but has {ConsumptionCount} consumption(s); leaving it in place.",
                    existing.Id, existing.PickTicketLineId, existing.Consumptions.Count);
                continue;
            }
            _db.AssemblyConsolidationLines.Remove(existing);
            removed++;
        }

        // A run that changes nothing skips both the save and the event, which keeps repeated
        // projections of the same ticket quiet.
        if (added > 0 || updated > 0 || removed > 0)
        {
            await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

            // Published after the save, so handlers that re-read the consolidation see the new
            // lines.
            var projectedEvent = new PickTicketConsolidationStateChangedEvent(
                consolidationId,
                PickTicketConsolidationType.Assembly);

            await _publisher.Publish(projectedEvent, cancellationToken).ConfigureAwait(false);
        }

        _logger.LogInformation(
            "Projected from pick ticket {PickTicketId} into assembly consolidation {ConsolidationId}: {LinesAdded} added, {LinesUpdated} updated, {LinesRemoved} removed.",
            pickTicketId, consolidationId, added, updated, removed);

        // The removed count is written to the log only; the result carries added and updated
        // counts.
        return new ProjectFromPickTicketResult
        {
            Skipped = false,
            LinesAdded = added,
            LinesUpdated = updated,
            ConsolidationId = consolidationId
        };
    }

    /// <summary>
    /// One row per picked lot of a pick ticket line; colours stay nullable here and are turned into
    /// empty strings when a new line is created.
    /// </summary>
    private sealed class PickTicketLineProjection
    {
        public Guid PickTicketLineId { get; set; }
        public int LineNumber { get; set; }
        public int ItemMasterId { get; set; }
        public int? LotId { get; set; }
        public int? SerialId { get; set; }
        public string? BgColor { get; set; }
        public string? FgColor { get; set; }
        public int PickedQuantity { get; set; }
        public int? CurrentCartId { get; set; }
        public int? PreviousCartId { get; set; }
    }

    public Task<ErrorOr<Success>> CompleteAsync(Guid consolidationId, CancellationToken cancellationToken = default)
        => Task.FromResult<ErrorOr<Success>>(AssemblyConsolidationErrors.NotImplemented(nameof(CompleteAsync)));

    public Task<ErrorOr<Success>> CancelAsync(Guid consolidationId, string? reason = null, CancellationToken cancellationToken = default)
        => Task.FromResult<ErrorOr<Success>>(AssemblyConsolidationErrors.NotImplemented(nameof(CancelAsync)));


    public async Task<ErrorOr<Success>> RecalculateStatusAsync(Guid consolidationId, CancellationToken cancellationToken = default)
    {
        // Delegates to the batch version with a one-element array.
        return await RecalculateStatusesAsync(new[] { consolidationId }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> RecalculateStatusesAsync(IEnumerable<Guid> consolidationIds, CancellationToken cancellationToken = default)
    {
        // Empty GUIDs and duplicates are dropped; an empty remaining list returns success without
        // touching the database.
        var ids = consolidationIds.Where(id => id != Guid.Empty).Distinct().ToList();
        if (ids.Count == 0) return Result.Success;

        // Read untracked because statuses are written through ExecuteUpdateAsync, which bypasses
        // the change tracker.
        var consolidations = await _db.AssemblyConsolidations
            .AsNoTracking()
            .Where(c => ids.Contains(c.Id))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Unknown ids are ignored rather than reported.
        if (consolidations.Count == 0) return Result.Success;

        var now = DateTime.UtcNow;
        var consumedTotals = await ConsumedTotalsByConsolidationAsync(
            consolidations.Select(c => c.Id).ToList(),
            cancellationToken).ConfigureAwait(false);

        foreach (var consolidation in consolidations)
        {
            // Cancelled is operator-driven and sticky.
            if (consolidation.Status == PickTicketConsolidationStatus.Cancelled) continue;
            // Statuses that ConsolidationStatuses.IsActive rejects are left unchanged.
            if (!ConsolidationStatuses.IsActive(consolidation.Status)) continue;

            // A consolidation with no lines has no entry in the totals, so it defaults to (0, 0)
            // and resolves to Draft.
            var totals = consumedTotals.GetValueOrDefault(consolidation.Id, (Expected: 0, Consumed: 0));
            // Status comes from summed line quantities versus summed consumptions. Nothing
            // consumed gives Draft. Consumed at or above expected gives Completed, for example
            // 10 expected and 10 or 12 consumed. Anything in between gives InProgress, for example
            // 10 expected and 4 consumed.
            var newStatus = totals switch
            {
                { Consumed: 0 } => PickTicketConsolidationStatus.Draft,
                not { Consumed: > 0 } => PickTicketConsolidationStatus.Draft,
                { Expected: var expected, Consumed: var consumed } when expected - consumed <= 0 => PickTicketConsolidationStatus.Completed,
                _ => PickTicketConsolidationStatus.InProgress
            };

            // Unchanged statuses cause no write, so only consolidations that actually move are
            // updated.
            if (newStatus == consolidation.Status) continue;

            // Each changed consolidation gets its own immediate UPDATE statement; no event is
            // published for status changes.
            await _db.AssemblyConsolidations
                .Where(c => c.Id == consolidation.Id)
                .ExecuteUpdateAsync(x => x
                    .SetProperty(c => c.Status, newStatus)
                    .SetProperty(c => c.UpdatedBy, "SYSTEM")
                    .SetProperty(c => c.UpdatedDateTime, now), cancellationToken)
                .ConfigureAwait(false);
        }

        return Result.Success;
    }

    // Clears the device binding of every line on the consolidation.
    public async Task<ErrorOr<Success>> RemoveFromDeviceAsync(Guid consolidationId)
    {
        // Lines are loaded tracked so clearing DeviceId on each is saved by SaveChangesAsync.
        var consolidation = await _db.AssemblyConsolidations
            .Include(ac => ac.Lines)
            .FirstOrDefaultAsync(ac => ac.Id == consolidationId)
            .ConfigureAwait(false);
        if (consolidation == null) return AssemblyConsolidationErrors.NotFound;

        // OfType keeps only AssemblyConsolidationLine entries from Lines; SaveChangesAsync runs
        // even when there are none.
        foreach (var line in consolidation.Lines.OfType<AssemblyConsolidationLine>())
        {
            line.DeviceId = null;
        }
        await _db.SaveChangesAsync().ConfigureAwait(false);
        return Result.Success;
    }

    public async Task<ErrorOr<Success>> DeleteAsync(Guid consolidationId, string updatedBy, CancellationToken cancellationToken = default)
    {
        // Delegates to the batch version, so a single delete also runs inside a transaction.
        return await DeleteAsync(new[] { consolidationId }, updatedBy, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<Guid> consolidationIds, string updatedBy, CancellationToken cancellationToken = default)
    {
        // Empty GUIDs and duplicates are dropped; nothing left means success with no transaction
        // opened.
        var ids = consolidationIds.Where(id => id != Guid.Empty).Distinct().ToList();
        if (ids.Count == 0) return Result.Success;

        // Caps how many ids go into each Contains list. For example, 1000 ids run as chunks of
        // 400, 400 and 200.
        const int PickTicketDetachChunkSize = 400;
        var now = DateTime.UtcNow;

        // One transaction spans every chunk, so either all listed consolidations are deleted or
        // none are.
        await using var transaction = await _db.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            foreach (var chunk in ids.Chunk(PickTicketDetachChunkSize))
            {
                // Pick tickets are detached before their consolidation rows are deleted in the
                // same chunk, so no ticket is left pointing at a deleted consolidation; updatedBy
                // is stamped on each detached ticket.
                await _db.PickTickets
                    .Where(pt => pt.PickTicketConsolidationId != null && chunk.Contains(pt.PickTicketConsolidationId.Value))
                    .ExecuteUpdateAsync(x => x
                        .SetProperty(pt => pt.PickTicketConsolidationId, (Guid?)null)
                        .SetProperty(pt => pt.UpdatedBy, updatedBy)
                        .SetProperty(pt => pt.UpdatedDateTime, now), cancellationToken)
                    .ConfigureAwait(false);

                // Set-based delete that bypasses the change tracker, so tracked entities in this
                // context are not updated to match.
                await _db.AssemblyConsolidations
                    .Where(c => chunk.Contains(c.Id))
                    .ExecuteDeleteAsync(cancellationToken)
                    .ConfigureAwait(false);
            }

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return Result.Success;
        }
        catch
        {
            // Any failure rolls back every chunk already processed, then the exception is rethrown
            // to the caller.
            await transaction.RollbackAsync(cancellationToken).ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// Returns (Expected, Consumed) per consolidation; consolidations without lines get no entry.
    /// </summary>
    private async Task<Dictionary<Guid, (int Expected, int Consumed)>> ConsumedTotalsByConsolidationAsync(
        IReadOnlyCollection<Guid> consolidationIds,
        CancellationToken cancellationToken)
    {
        // One row per line: its quantity plus the sum of its consumptions. The nullable cast makes
        // a line without consumptions yield 0 instead of a null sum.
        var rows = await _db.AssemblyConsolidationLines
            .Where(l => consolidationIds.Contains(l.ConsolidationId))
            .Select(l => new
            {
                l.ConsolidationId,
                Expected = l.Quantity,
                Consumed = l.Consumptions.Sum(c => (int?)c.Quantity) ?? 0
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Grouped in memory. For example, lines of 6 and 4 with consumptions 3 and 1 give (10, 4),
        // which the status switch turns into InProgress.
        return rows.GroupBy(r => r.ConsolidationId)
            .ToDictionary(g => g.Key, g => (Expected: g.Sum(r => r.Expected), Consumed: g.Sum(r => r.Consumed)));
    }
}
