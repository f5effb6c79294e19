using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst;
using Microsoft.EntityFrameworkCore;

namespace CYNOTIA.Mgr.Services.Transition;

/// <summary>
/// Transitions historical Order Management data from the legacy, read-only store
/// into the Management context.
/// </summary>
public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    /// <summary>
    /// Resolves legacy <c>Batch.Id</c> values to the
    /// <c>PickTicketBatch.Id</c> (Guid). If no matching
    /// <c>PickTicketBatch.Name</c> row exists, one is created and the cache updated.
    /// </summary>
    private async Task<BatchCache> BuildBatchCacheAsync(
        IQueryable<OrderHeader> headerScope,
        string updatedBy,
        CancellationToken cancellationToken)
    {
        Dictionary<int, Guid> legacyToCynotia = new();
        Dictionary<int, string> legacyIdToName = new();

        // 1) collect distinct legacy batch ids referenced in scope
        List<int> distinctLegacyBatchIds = await (headerScope ?? this._db.OrderHeaders)
            .Where(oh => oh.BatchId != null)
            .Select(oh => oh.BatchId!.Value)
            .Distinct()
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // No referenced batches means empty caches and no database writes.
        if (distinctLegacyBatchIds.Count == 0)
        {
            return new BatchCache(legacyToCynotia, legacyIdToName);
        }

        // 2) read legacy batch rows
        var rawBatches = await this._db.Batches
            .AsNoTracking()
            .Where(b => distinctLegacyBatchIds.Contains(b.Id))
            .Select(b => new
            {
                b.Id,
                b.Name,
                b.Sequence,
                b.Notes,
                b.Status,
                b.DeviceId
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // Referenced ids missing from the legacy table yield empty caches rather than a failure.
        if (rawBatches.Count == 0)
        {
            return new BatchCache(legacyToCynotia, legacyIdToName);
        }

        // Collapse duplicate legacy Batch ids that share the same Name (the same
        // logical batch created more than once across versions). Pick the row
        // whose id we report back to caches.
        var distinctLegacyByName = rawBatches
                .Where(b => b.Name != null)
                .GroupBy(b => b.Name!, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        List<string> legacyNames = distinctLegacyByName.Keys.ToList();
        List<PickTicketBatch> existingCynotiaBatches = await this._db.PickTicketBatches
            .Where(b => legacyNames.Contains(b.Name!))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        // map from name (case-insensitive) to cynotia id
        Dictionary<string, Guid> cynotiaByName = new(StringComparer.OrdinalIgnoreCase);
        foreach (PickTicketBatch wb in existingCynotiaBatches)
        {
            cynotiaByName[wb.Name!] = wb.Id;
        }

        // 3) insert missing cynotia rows with the legacy property columns
        //    (Sequence, Notes, Status, DeviceId) and keep existing rows in sync.
        List<PickTicketBatch> createdThisRun = new();
        // Legacy rows are grouped by name case-insensitively, so a name appears once here; the
        // first row of each group supplies the values used to create or sync the batch.
        foreach (var (name, legacy) in distinctLegacyByName)
        {
            PickTicketBatch? existing = existingCynotiaBatches
                .FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

            if (existing == null)
            {
                PickTicketBatch created = new PickTicketBatch
                {
                    Name = legacy.Name,
                    BatchNumber = legacy.Id,
                    Sequence = legacy.Sequence,
                    Notes = legacy.Notes,
                    Status = MapBatchStatus(legacy.Status),
                    DeviceId = legacy.DeviceId
                };
                created.UpdatedBy = updatedBy;
                _db.PickTicketBatches.Add(created);
                createdThisRun.Add(created);
                continue;
            }

            // Properties are assigned only when they differ, and the audit fields change only
            // then, so a rerun on unchanged data leaves existing rows untouched.
            bool mutated = false;
            if (existing.Sequence != legacy.Sequence)
            {
                existing.Sequence = legacy.Sequence;
                mutated = true;
            }
            if (existing.Notes != legacy.Notes)
            {
                existing.Notes = legacy.Notes;
                mutated = true;
            }
            // Status is compared after mapping, so legacy values that map to the same status do
            // not count as a change.
            PickTicketBatchStatus newStatus = MapBatchStatus(legacy.Status);
            if (existing.Status != newStatus)
            {
                existing.Status = newStatus;
                mutated = true;
            }
            if (existing.DeviceId != legacy.DeviceId)
            {
                existing.DeviceId = legacy.DeviceId;
                mutated = true;
            }
            if (mutated)
            {
                existing.UpdatedBy = updatedBy;
                existing.UpdatedDateTime = DateTime.UtcNow;
            }
        }

        // Nothing is written when no batch was added or modified.
        if (createdThisRun.Count > 0 || this._db.ChangeTracker.HasChanges())
        {
            await this._db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        }

        // refresh cynotiaByName with newly created rows so the caller has them
        foreach (PickTicketBatch created in createdThisRun)
        {
            // Ids of new rows are read after the save, so the cache holds the keys as saved.
            cynotiaByName[created.Name!] = created.Id;
        }

        // 4) build legacy-int-id -> cynotia-Guid mapping
        foreach (var legacy in rawBatches)
        {
            // Every named legacy id is mapped, duplicates included, so ids 7 and 12 both named "B-01"
            // resolve to the same batch Guid.
            if (legacy.Name == null)
            {
                continue;
            }
            legacyIdToName[legacy.Id] = legacy.Name!;
            if (cynotiaByName.TryGetValue(legacy.Name!, out Guid cynotiaId))
            {
                legacyToCynotia[legacy.Id] = cynotiaId;
            }
        }

        return new BatchCache(legacyToCynotia, legacyIdToName);
    }

}
