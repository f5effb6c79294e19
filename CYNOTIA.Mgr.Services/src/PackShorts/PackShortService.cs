/*
 * Applies pack shorts to one consolidation in two phases. First every input is checked: entries
 * present, quantities positive, reason code known, each line in the consolidation, and each line's
 * summed shorts within what is left to pack. Then each entry is added to its pick ticket line's
 * shortage record, with its own performed entry. Per-line quantity errors are gathered and
 * returned together, while the earlier checks return on the first failure. A record is taken from
 * the line, then from stored records for its pick ticket line, and only then created; one save
 * writes everything.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.PackShorts.Models;

namespace CYNOTIA.Mgr.Services.PackShorts;

/// <summary>
/// Records pack shorts against the consolidation lines of one consolidation. A pick ticket line
/// has one shortage record; each applied short adds to its quantity and adds a performed entry.
/// Nothing is saved unless every entry passes.
/// </summary>
public class PackShortService : IPackShortService
{
    private readonly ManagerContext _db;

    public PackShortService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<Success>> ApplyPackShortsAsync(ApplyPackShortsData data, CancellationToken cancellationToken = default)
    {
        if (data.Shorts.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one pack short must be provided.");
        }

        if (data.Shorts.Any(s => s.ShortedQuantity <= 0))
        {
            return Error.Validation("General.Validation", "Shorted quantity must be greater than zero.");
        }

        // A null ReasonCodeId skips the lookup and is stored as null on each performed entry.
        if (data.ReasonCodeId.HasValue
            && !await _db.ReasonCodes.AnyAsync(r => r.Id == data.ReasonCodeId.Value, cancellationToken).ConfigureAwait(false))
        {
            return Error.NotFound("General.NotFound", "Reason code not found.");
        }

        var lineIds = data.Shorts.Select(s => s.ConsolidationLineId).Distinct().ToList();
        // Filtering on ConsolidationId as well as id means a line of another consolidation is
        // reported as missing below rather than shorted.
        var lines = await _db.FulfillableConsolidationLines
            .Include(l => l.Packs)
            .Include(l => l.Short).ThenInclude(s => s.ShortsPerformed)
            .Where(l => l.ConsolidationId == data.ConsolidationId && lineIds.Contains(l.Id))
            .ToDictionaryAsync(l => l.Id, cancellationToken)
            .ConfigureAwait(false);

        var missing = lineIds.Where(id => !lines.ContainsKey(id)).ToList();
        if (missing.Count > 0)
        {
            return Error.NotFound("General.NotFound", $"Consolidation lines not found: {string.Join(", ", missing)}");
        }

        // Several entries for one line are added up before the check against what is left unpacked.
        var errors = new List<Error>();
        foreach (var group in data.Shorts.GroupBy(s => s.ConsolidationLineId))
        {
            var line = lines[group.Key];
            // Example: Quantity 10, packs of 3 and 2 and an existing short of 1 leave 4; entries
            // of 3 and 2 for that line sum to 5, so the line fails.
            int remaining = line.Quantity - line.Packs.Sum(p => p.Quantity) - (line.Short?.ShortedQuantity ?? 0);
            int requested = group.Sum(s => s.ShortedQuantity);
            if (requested > remaining)
            {
                errors.Add(Error.Validation("General.Validation",
                    $"Line {line.LineNumber} has {remaining} left to pack and can't be shorted by {requested}."));
            }
        }

        if (errors.Count > 0)
        {
            // The list converts to an ErrorOr holding every error, and nothing has been changed
            // yet.
            return errors;
        }

        // Lines of the same pick ticket line share one shortage record, as the transition service
        // keeps them.
        var pickTicketLineIds = lines.Values.Select(l => l.PickTicketLineId).Distinct().ToList();
        // Keyed by PickTicketLineId, so a line without its own Short still finds a record already
        // stored for its pick ticket line.
        var shorts = await _db.PickTicketConsolidationLineShorts
            .Include(s => s.ShortsPerformed)
            .Where(s => pickTicketLineIds.Contains(s.PickTicketLineId))
            .ToDictionaryAsync(s => s.PickTicketLineId, cancellationToken)
            .ConfigureAwait(false);

        var now = DateTime.UtcNow;
        foreach (var entry in data.Shorts)
        {
            var line = lines[entry.ConsolidationLineId];
            var shortRecord = line.Short;
            if (shortRecord is null && !shorts.TryGetValue(line.PickTicketLineId, out shortRecord))
            {
                shortRecord = new PickTicketConsolidationLineShort
                {
                    PickTicketLineId = line.PickTicketLineId,
                    UpdatedBy = data.UpdatedBy,
                    CreatedDateTime = now,
                };
                _db.PickTicketConsolidationLineShorts.Add(shortRecord);
                // New records go into the dictionary so a later entry for another line of the same
                // pick ticket line reuses this record instead of adding a second one.
                shorts[line.PickTicketLineId] = shortRecord;
            }

            // A line that had no record is linked both ways, so the record also lists it among its
            // ConsolidationLines.
            if (line.Short is null)
            {
                line.Short = shortRecord;
                shortRecord.ConsolidationLines.Add(line);
            }

            shortRecord.ShortedQuantity += entry.ShortedQuantity;
            shortRecord.UpdatedBy = data.UpdatedBy;
            shortRecord.UpdatedDateTime = now;
            // Each input entry gets its own performed row, so two entries for one line add two
            // rows while the record holds their sum.
            shortRecord.ShortsPerformed.Add(new PickTicketConsolidationLineShortPerformed
            {
                ShortedQuantity = entry.ShortedQuantity,
                ReasonCodeId = data.ReasonCodeId,
                UserId = data.UserId,
                UpdatedBy = data.UpdatedBy,
                CreatedDateTime = now,
                UpdatedDateTime = now,
            });
        }

        // The only save: new records, quantity changes and performed rows are written together.
        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return Result.Success;
    }
}
