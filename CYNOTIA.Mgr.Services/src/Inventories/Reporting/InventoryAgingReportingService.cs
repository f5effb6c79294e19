/*
 * Builds the aging report from one query over inventory rows with a non-zero quantity, optionally
 * limited to one item. For each row it picks one of four dates according to DateType, turns that
 * date into whole days before the as-of time, and puts the row's quantity into the first bucket
 * whose upper bound covers that age. Rows are then grouped per item, or per item and location
 * name, summed per bucket, and sorted by item number and then location. Everything after the query
 * runs in memory.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting;

/// <summary>
/// Default implementation of IInventoryAgingReportingService: each inventory row is aged from the
/// chosen date and its quantity falls into one bucket.
/// </summary>
public class InventoryAgingReportingService : IInventoryAgingReportingService
{
    private readonly ManagerContext _db;

    public InventoryAgingReportingService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<InventoryAgingReport>> GetInventoryAgingAsync(ReportInventoryAgingFormData data)
    {
        // Duplicates are dropped and the bounds sorted, so [60, 30, 30] behaves as [30, 60]. A
        // null list becomes empty and is rejected, and so is any list whose smallest bound is zero
        // or less.
        var bounds = (data.BucketDays ?? []).Distinct().OrderBy(d => d).ToList();
        if (bounds.Count == 0 || bounds[0] <= 0)
            return Error.Validation("General.Validation", "Aging buckets must be given as positive numbers of days.");

        var asOf = data.AsOfDate ?? DateTime.UtcNow;
        // The item filter is an exact match that ignores case, not a substring search.
        var itemNumber = data.ItemNumber?.Trim().ToUpper();

        // Rows with zero quantity are left out, but negative quantities stay and reduce the bucket
        // sums.
        var query = _db.Inventories.AsNoTracking().Where(i => i.Quantity != 0);
        if (!string.IsNullOrEmpty(itemNumber))
            query = query.Where(i => i.ItemMaster.ItemNumber.ToUpper() == itemNumber);

        var rows = await query
            .Select(i => new
            {
                i.ItemMasterId,
                i.ItemMaster.ItemNumber,
                i.ItemMaster.ItemDescription,
                LocationName = i.Location == null ? null : i.Location.Name,
                i.Quantity,
                i.UpdatedDateTime,
                i.CreateDateTime,
                i.ItemMaster.LastPickedDateTime,
                ItemCreateDateTime = i.ItemMaster.CreateDateTime
            })
            .ToListAsync()
            .ConfigureAwait(false);

        var labels = new List<string>();
        // Example: bounds [30, 60, 90] give the labels 0-30, 31-60, 61-90 and 90+. Bucket i holds
        // ages up to bounds[i], and the last bucket holds ages above the largest bound.
        var lower = 0;
        foreach (var bound in bounds)
        {
            labels.Add($"{lower}-{bound}");
            lower = bound + 1;
        }
        labels.Add($"{bounds[^1]}+");

        var report = new InventoryAgingReport
        {
            AsOfUtc = asOf,
            Grain = data.Grain,
            DateType = data.DateType,
            Buckets = labels
        };

        var dated = rows.Select(r =>
        {
            // Any DateType value other than the three listed here ages by UpdatedDateTime.
            var date = data.DateType switch
            {
                InventoryAgingDateType.InventoryCreated => r.CreateDateTime,
                InventoryAgingDateType.ItemPicked => r.LastPickedDateTime,
                InventoryAgingDateType.ItemCreated => r.ItemCreateDateTime,
                _ => r.UpdatedDateTime
            };
            // TimeSpan.Days truncates, so an age of 30 days and 23 hours counts as 30 and falls in
            // 0-30. Dates after asOf count as age 0.
            var age = Math.Max(0, (asOf - date).Days);
            // FindIndex gives -1 when the age exceeds every bound. That maps to index
            // bounds.Count, the "+" bucket: age 95 with [30, 60, 90] goes to bucket 3.
            var bucket = bounds.FindIndex(b => age <= b);
            return (Row: r, Date: date, Age: age, Bucket: bucket < 0 ? bounds.Count : bucket);
        });

        // In the Summary grain the location part of the key is null, so all locations of an item
        // collapse into one row. In LocationDetails, rows without a location share one group with
        // a null location.
        foreach (var group in dated.GroupBy(d => (d.Row.ItemMasterId, Location: data.Grain == InventoryAgingGrain.LocationDetails ? d.Row.LocationName : null)))
        {
            // The row with the earliest chosen date supplies OldestDate and OldestAgeDays, and
            // also the item number and description shown for the group.
            var oldest = group.MinBy(d => d.Date);
            var quantities = new int[labels.Count];
            foreach (var d in group)
                quantities[d.Bucket] += d.Row.Quantity;

            report.Rows.Add(new InventoryAgingRow
            {
                ItemId = group.Key.ItemMasterId,
                ItemNumber = oldest.Row.ItemNumber,
                ItemDescription = oldest.Row.ItemDescription,
                Location = group.Key.Location,
                Quantity = group.Sum(d => d.Row.Quantity),
                OldestDate = oldest.Date,
                OldestAgeDays = oldest.Age,
                BucketQuantities = quantities.ToList()
            });
        }

        // Sorted after grouping. A null Location sorts before named locations of the same item.
        report.Rows = report.Rows
            .OrderBy(r => r.ItemNumber, StringComparer.OrdinalIgnoreCase)
            .ThenBy(r => r.Location, StringComparer.OrdinalIgnoreCase)
            .ToList();
        return report;
    }
}
