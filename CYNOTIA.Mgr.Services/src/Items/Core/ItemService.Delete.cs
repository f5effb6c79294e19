/*
 * Deletes items chunk by chunk in groups of _chunkSize, after collapsing duplicate ids. For each
 * chunk it loads the items with their dependent rows, deletes or unlinks those rows, adds an
 * ItemDeleted history row, removes the item and then saves. Each chunk is written by its own save.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Items.Core;

public partial class ItemService
{
    /// <summary>
    /// Deletes the items with their alias links, dedicated location links, tags, stats and pricing
    /// rows, and writes an ItemDeleted history row for each. Ids that match no item are skipped.
    /// </summary>
    public async Task<ErrorOr<Success>> DeleteAsync(IEnumerable<int> itemIds, string updatedBy)
    {
        var ids = itemIds.Distinct().ToList();
        // An empty list is refused as a Validation error before any database work.
        if (ids.Count == 0)
        {
            return Error.Validation("General.Validation", "At least one item must be provided.");
        }

        var now = DateTime.UtcNow;
        foreach (var chunk in ids.Chunk(_chunkSize))
        {
            var items = await _db.ItemMasters
                .Include(i => i.ItemMetadataList)
                .Include(i => i.ItemAliases)
                .Include(i => i.DedicatedLocations)
                .Include(i => i.Tags)
                .Include(i => i.Stats)
                .Include(i => i.PricingInfo)
                .Where(i => chunk.Contains(i.Id))
                .ToListAsync().ConfigureAwait(false);

            foreach (var item in items)
            {
                // Metadata, stats and pricing rows are deleted outright, while the alias,
                // dedicated-location and tag collections are cleared, which removes the item's
                // links to them.
                _db.ItemMetadata.RemoveRange(item.ItemMetadataList);
                item.ItemAliases.Clear();
                item.DedicatedLocations.Clear();
                item.Tags.Clear();
                if (item.Stats is not null)
                {
                    _db.ItemMasterStats.Remove(item.Stats);
                }
                if (item.PricingInfo is not null)
                {
                    _db.Remove(item.PricingInfo);
                }

                // Number, description and custom fields are copied into the history row before the
                // item is removed, so the record outlives the item.
                _db.HistoryLogs.Add(new HistoryLog
                {
                    Type = HistoryLogRecordType.ItemDeleted,
                    ItemNumber = item.ItemNumber,
                    ItemDescription = item.ItemDescription,
                    User = updatedBy,
                    RecordDateTime = now,
                    CustomField1 = item.CustomField1,
                    CustomField2 = item.CustomField2,
                    CustomField3 = item.CustomField3,
                    CustomField4 = item.CustomField4
                });

                _db.ItemMasters.Remove(item);
            }

            // Ids that match no item load nothing and are passed over without an error.
            await _db.SaveChangesAsync().ConfigureAwait(false);
        }

        return Result.Success;
    }
}
