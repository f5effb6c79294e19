/*
 * Turns cycle-count history entries into two reports: a flat list of log rows enriched with item,
 * user and location details, and a per-item accuracy summary with report-wide totals. Each method
 * first loads the matching HistoryLog entries in one query. It then collects the distinct item
 * numbers, location names and, for the flat list, user names from those entries, resolves each set
 * with one more query into case-insensitive dictionaries, and joins them to the entries in memory.
 * Quantities are stored as text and parsed, and any value that fails to parse counts as zero.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.CycleCounts.Reporting.Models;
using CYNOTIA.Mgr.Services.Reporting;

namespace CYNOTIA.Mgr.Services.CycleCounts.Reporting;

/// <summary>
/// Builds cycle-count reports from <see cref="HistoryLog"/>.
/// </summary>
public class CycleCountReportingService : ICycleCountReportingService
{
    /// <summary>
    /// Injected context used by every query here; nothing is added or saved through it.
    /// </summary>
    private readonly ManagerContext _db;

    public CycleCountReportingService(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// Gets the cycle-count rows in a window, one row per history entry and
    /// without aggregation. A row qualifies when it is a completed count
    /// (<see cref="HistoryLogRecordType.CycleCountComplete"/>) or a
    /// cycle-count quantity revision
    /// (<see cref="HistoryLogRecordType.CycleCountPerformed"/>).
    /// The window is on <see cref="HistoryLog.RecordDateTime"/> and inclusive at both ends.
    /// </summary>
    public async Task<ErrorOr<List<CycleCountCompleteRow>>> GetCycleCountCompleteRowsAsync(
        DateTime start,
        DateTime? end)
    {
        // The window is compared directly against RecordDateTime with no time-zone conversion, and
        // a null end leaves it open-ended.
        var logRows = await _db.HistoryLogs.AsNoTracking()
            .Where(h => (h.Type == HistoryLogRecordType.CycleCountComplete
                    || h.Type == HistoryLogRecordType.CycleCountPerformed)
                && h.RecordDateTime >= start
                && (end == null || h.RecordDateTime <= end))
            .Select(h => new
            {
                h.Id,
                h.ItemNumber,
                h.ItemDescription,
                h.Qty1,
                h.Qty2,
                h.Area1,
                h.Location1,
                h.User,
                h.RecordDateTime,
                h.Type,
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // These lists use the default case-sensitive Distinct, so item numbers differing only in
        // case are all sent to the database, while the lookups built from the results ignore case.
        var itemNumbers = logRows.Where(l => l.ItemNumber != null).Select(l => l.ItemNumber!).Distinct().ToList();
        var userNames = logRows.Where(l => l.User != null).Select(l => l.User!).Distinct().ToList();
        var locationNames = logRows.Where(l => l.Location1 != null).Select(l => l.Location1!).Distinct().ToList();

        // Item id and custom fields keyed by item number ignoring case, so a log entry whose item
        // number differs only in letter case still picks up its item.
        var itemLookup = (await _db.ItemMasters.AsNoTracking()
            .Where(i => itemNumbers.Contains(i.ItemNumber))
            .Select(i => new
            {
                i.Id,
                i.ItemNumber,
                i.CustomField1,
                i.CustomField2,
                i.CustomField3,
                i.CustomField4,
            })
            .ToListAsync()
            .ConfigureAwait(false))
            .ToDictionary(i => i.ItemNumber, StringComparer.OrdinalIgnoreCase);

        // Maps user name to user id, ignoring case, for the UserId column.
        var userLookup = await _db.Users.AsNoTracking()
            .Where(u => userNames.Contains(u.UserName))
            .ToDictionaryAsync(u => u.UserName, u => u.Id, StringComparer.OrdinalIgnoreCase)
            .ConfigureAwait(false);

        // Zone, zone categories, and facility come from the Location master;
        // zone categories are pivoted into one display string.
        var locationLookup = (await _db.Locations.AsNoTracking()
            .Where(l => locationNames.Contains(l.Name))
            .Select(l => new
            {
                l.Name,
                l.Id,
                ZoneName = l.Zone!.Name,
                ZoneCategories = l.Zone!.Categories.Select(c => c.Name).ToList(),
                FacilityName = l.Facility!.Name,
            })
            .ToListAsync()
            .ConfigureAwait(false))
            .ToDictionary(l => l.Name, StringComparer.OrdinalIgnoreCase);

        // Capacity is one per log entry because no entry is dropped; an entry with no matching
        // item, location or user still produces a row with those columns left null.
        var rows = new List<CycleCountCompleteRow>(logRows.Count);

        foreach (var l in logRows)
        {
            // TryParse leaves zero when the text is null or not an integer, so Qty1 "12" with an
            // unparseable Qty2 yields DeltaQty -12.
            int.TryParse(l.Qty1, out var qty1);
            int.TryParse(l.Qty2, out var qty2);

            // Null names are swapped for string.Empty because Dictionary.TryGetValue throws
            // ArgumentNullException on a null key.
            itemLookup.TryGetValue(l.ItemNumber ?? string.Empty, out var item);
            locationLookup.TryGetValue(l.Location1 ?? string.Empty, out var location);
            // Nullable so that an unknown user gives null rather than a user id of zero.
            int? userId = userLookup.TryGetValue(l.User ?? string.Empty, out var foundUserId)
                ? foundUserId
                : null;

            // DeltaQty is second quantity minus first, so a revision from 10 to 7 reports -3;
            // every row whose type is not CycleCountComplete is labelled "Performed".
            rows.Add(new CycleCountCompleteRow
            {
                Id = l.Id,
                ItemId = item?.Id,
                ItemNumber = l.ItemNumber ?? string.Empty,
                ItemDescription = l.ItemDescription,
                Qty1 = qty1,
                Qty2 = qty2,
                DeltaQty = qty2 - qty1,
                Location1 = l.Location1,
                LocationId = location?.Id,
                Zone = location?.ZoneName,
                ZoneCategories = location != null ? string.Join(", ", location.ZoneCategories) : null,
                Facility = location?.FacilityName ?? l.Area1, // Fall back to the point-in-time facility if the Location is not found

                User = l.User,
                UserId = userId,
                RecordDateTime = l.RecordDateTime,

                RecordType = l.Type == HistoryLogRecordType.CycleCountComplete ? "Completed" : "Performed",
                CustomField1 = item?.CustomField1,
                CustomField2 = item?.CustomField2,
                CustomField3 = item?.CustomField3,
                CustomField4 = item?.CustomField4,
            });
        }

        // The list converts implicitly to ErrorOr; this method has no error path of its own.
        return rows;
    }

    /// <summary>
    /// Builds the per-item cycle count accuracy report in a date window,
    /// optionally narrowed by item category, zone, and zone category
    /// (the zone's categories, e.g. a freezer class).
    /// </summary>
    public async Task<ErrorOr<CycleCountAccuracyReport>> GetCycleCountAccuracyAsync(
        ReportCycleCountAccuracyFormData data)
    {
        // The tenant's time zone decides what "today" is and converts local day boundaries to UTC
        // for the query.
        var timeZone = await ReportClock.ResolveTenantZoneAsync(_db).ConfigureAwait(false);

        // When no dates are supplied the report covers the last seven days,
        // up to and including today.
        var now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timeZone);
        // Only the date part is kept, so with no dates supplied the end is today and the start is
        // six days earlier, giving seven days counting both ends.
        var endDate = (data.EndDate ?? now).Date;
        var startDate = (data.StartDate ?? endDate.AddDays(-6)).Date;

        if (startDate > endDate)
        {
            return Error.Validation("General.Validation", "The start date must fall on or before the end date.");
        }

        // [startUtc, endUtc) in UTC — the whole tenant day start..end, inclusive of `end`.
        var startUtc = ReportClock.ToUtc(startDate, timeZone);
        // The end bound is midnight after endDate, so the query's strict less-than still takes in
        // all of endDate.
        var endUtc = ReportClock.ToUtc(endDate.AddDays(1), timeZone);

        // A completed item stamp is one count event: one user counting one
        // location, stamped with the quantity they found. Only the reporting
        // columns are fetched.
        var counts = await _db.HistoryLogs
            .Where(h => h.Type == HistoryLogRecordType.CycleCountComplete
                && h.RecordDateTime >= startUtc
                && h.RecordDateTime < endUtc
                && h.ItemNumber != null)
            .Select(h => new
            {
                h.ItemNumber,
                h.Location1,
                h.Qty1,
                h.Qty2,
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // Item numbers are non-null here because the query filtered out null ones.
        var items = await ResolveCountedItemsAsync(counts.Select(c => c.ItemNumber!)).ConfigureAwait(false);
        // Null and blank location names are passed through and discarded inside the helper.
        var locations = await ResolveCountedLocationsAsync(counts.Select(c => c.Location1)).ConfigureAwait(false);

        var report = new CycleCountAccuracyReport
        {
            StartDate = startDate,
            EndDate = endDate,
            GeneratedLocal = now,
            TimeZoneName = timeZone.StandardName,
            AdjustmentsOnly = data.AdjustmentsOnly,
        };

        // A null set means that filter is off; only a non-empty selection narrows the report.
        var itemCategoryFilter = ToFilterSet(data.ItemCategories);
        var zoneFilter = ToFilterSet(data.Zones);
        var zoneCategoryFilter = ToFilterSet(data.ZoneCategories);

        // All three collections ignore case, so counts for "ab1" and "AB1" fold into one row and
        // one location.
        var rowsByItem = new Dictionary<string, CycleCountAccuracyRow>(StringComparer.OrdinalIgnoreCase);
        var locationsByItem = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        var allLocations = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var count in counts)
        {
            var itemNumber = count.ItemNumber!;
            items.TryGetValue(itemNumber, out var item);

            // No item-master row for the count (deleted item) is kept; inactive
            // items only when asked for.
            if (item != null && !item.IsActive && !data.IncludeInactive) continue;
            // A count with no item-master row has a null category, so it passes only when no
            // category filter is set or the normalised null value is among the selected ones.
            if (!Matches(itemCategoryFilter, item?.Category)) continue;

            locations.TryGetValue(count.Location1 ?? string.Empty, out var location);
            // Unlike Matches, the zone-category test needs only one overlapping category and does
            // not normalise; a location with no master record has no categories and is dropped
            // whenever that filter is set.
            if (!Matches(zoneFilter, location?.Zone)) continue;
            if (zoneCategoryFilter != null
                && !(location?.ZoneCategories ?? new List<string>()).Any(zoneCategoryFilter.Contains))
            {
                continue;
            }

            // The row and its location set are created together, so the later lookup in
            // locationsByItem always finds a set.
            if (!rowsByItem.TryGetValue(itemNumber, out var row))
            {
                row = new CycleCountAccuracyRow
                {
                    ItemNumber = itemNumber,
                    ItemId = item?.Id,
                    ItemDescription = item?.ItemDescription,
                };
                rowsByItem[itemNumber] = row;
                locationsByItem[itemNumber] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            }

            // Qty1 is the quantity on record before the count and Qty2 the quantity found.
            int.TryParse(count.Qty1, out var previousQty);
            int.TryParse(count.Qty2, out var countedQty);

            // Counts of 10→8 and then 5→5 give TotalCounts 2, TotalUnitsCounted 13, TotalAdjusted
            // -2, AbsoluteAdjusted 2, CountsMatched 1 and UnitVarianceBasis 15 (10 + 5).
            row.TotalCounts++;
            row.TotalUnitsCounted += countedQty;
            row.TotalAdjusted += countedQty - previousQty;
            row.AbsoluteAdjusted += Math.Abs(countedQty - previousQty);
            if (countedQty == previousQty)
            {
                row.CountsMatched++;
            }
            // The larger of the two quantities is the per-count base for unit accuracy, so
            // over-counts and under-counts are weighed alike.
            row.UnitVarianceBasis += Math.Max(previousQty, countedQty);

            // Counts with a blank location still add to the totals but not to any location tally.
            if (!string.IsNullOrWhiteSpace(count.Location1))
            {
                locationsByItem[itemNumber].Add(count.Location1);
                allLocations.Add(count.Location1);
            }
        }

        var allRows = new List<CycleCountAccuracyRow>(rowsByItem.Count);
        var adjustedRows = new List<CycleCountAccuracyRow>();

        // Dictionary order does not matter because the rows are sorted at the end.
        foreach (var (itemNumber, row) in rowsByItem)
        {
            row.LocationsCounted = locationsByItem[itemNumber].Count;
            row.CountAccuracyRate = Rate(row.CountsMatched, row.TotalCounts);
            // With the sample above, unit accuracy is (15 - 2) / 15 = 0.8667 and count accuracy is
            // 1 / 2 = 0.5.
            row.UnitAccuracyRate = Rate(row.UnitVarianceBasis - row.AbsoluteAdjusted, row.UnitVarianceBasis);

            report.TotalCounts += row.TotalCounts;
            report.TotalUnitsCounted += row.TotalUnitsCounted;
            report.TotalAdjusted += row.TotalAdjusted;
            report.AbsoluteAdjusted += row.AbsoluteAdjusted;
            report.CountsMatched += row.CountsMatched;
            report.UnitVarianceBasis += row.UnitVarianceBasis;

            allRows.Add(row);
            // AbsoluteAdjusted is tested rather than TotalAdjusted because a +2 and a -2 would net
            // to zero yet still be adjustments.
            if (row.AbsoluteAdjusted != 0)
            {
                adjustedRows.Add(row);
            }
        }

        report.LocationsCounted = allLocations.Count;
        report.ItemsCounted = allRows.Count;
        report.ItemsAdjusted = adjustedRows.Count;
        // Counted minus net adjustment equals the sum of the prior quantities, since each
        // adjustment is counted minus previous.
        report.TotalPreviousUnits = report.TotalUnitsCounted - report.TotalAdjusted;
        report.CountAccuracyRate = Rate(report.CountsMatched, report.TotalCounts);
        report.UnitAccuracyRate = Rate(report.UnitVarianceBasis - report.AbsoluteAdjusted, report.UnitVarianceBasis);
        // Share of items that needed no adjustment in any count.
        report.ItemAccuracyRate = Rate(report.ItemsCounted - report.ItemsAdjusted, report.ItemsCounted);

        // Report totals above always cover every qualifying item; AdjustmentsOnly narrows only the
        // listed rows.
        var reportRows = data.AdjustmentsOnly ? adjustedRows : allRows;
        // Taken before the 250-row cap, so it can exceed the number of rows actually returned.
        report.TotalRowCount = reportRows.Count;
        // Largest absolute adjustment first, ties by description, or item number when there is
        // none, ignoring case.
        report.Rows = reportRows
            .OrderByDescending(r => r.AbsoluteAdjusted)
            .ThenBy(r => r.ItemDescription ?? r.ItemNumber, StringComparer.OrdinalIgnoreCase)
            .Take(250)
            .ToList();

        return report;
    }

    /// <summary>
    /// Returns null instead of dividing by zero, and rounds to four places, so 2 / 3 gives 0.6667.
    /// </summary>
    private static decimal? Rate(int numerator, int denominator)
        => denominator == 0 ? null : Math.Round((decimal)numerator / denominator, 4);

    /// <summary>
    /// Turns a multi-select filter into a set for O(1) membership, or
    /// <c>null</c> when no filter applies (nothing selected = include all).
    /// </summary>
    private static HashSet<string>? ToFilterSet(List<string> selected)
        => selected is { Count: > 0 }
            ? new HashSet<string>(selected, StringComparer.OrdinalIgnoreCase)
            : null;

    /// <summary>
    /// Whether <paramref name="value"/> passes the filter. A null set
    /// passes everything; otherwise the (normalised) value must be among the
    /// selected ones.
    /// </summary>
    private static bool Matches(HashSet<string>? selected, string? value)
        => selected == null
           || selected.Contains(ReportDefaults.NormaliseFilterValue(value));

    /// <summary>
    /// Loads the item-master details for the counted items, keyed by item number.
    /// </summary>
    private async Task<Dictionary<string, CountedItem>> ResolveCountedItemsAsync(IEnumerable<string> itemNumbers)
    {
        // Duplicates are removed ignoring case, and an empty list returns an empty map without a
        // query.
        var distinct = itemNumbers.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        if (distinct.Count == 0)
        {
            return new Dictionary<string, CountedItem>(StringComparer.OrdinalIgnoreCase);
        }

        var items = await _db.ItemMasters.AsNoTracking()
            .Where(i => distinct.Contains(i.ItemNumber))
            .Select(i => new CountedItem
            {
                Id = i.Id,
                ItemNumber = i.ItemNumber,
                ItemDescription = i.ItemDescription,
                Category = i.Category,
                IsActive = i.IsActive,
            })
            .ToListAsync()
            .ConfigureAwait(false);

        // Keyed ignoring case to match the case-insensitive lookups in the accuracy loop.
        return items.ToDictionary(i => i.ItemNumber, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Loads the zone and zone categories for the counted locations, keyed by location name.
    /// </summary>
    private async Task<Dictionary<string, CountedLocation>> ResolveCountedLocationsAsync(IEnumerable<string?> names)
    {
        // Null and blank names are removed before the query, since they cannot key the result map.
        var distinct = names
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n!)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (distinct.Count == 0)
        {
            return new Dictionary<string, CountedLocation>(StringComparer.OrdinalIgnoreCase);
        }

        var locations = await _db.Locations.AsNoTracking()
            .Where(l => distinct.Contains(l.Name))
            .Select(l => new CountedLocation
            {
                Name = l.Name,
                Zone = l.Zone!.Name,
                ZoneCategories = l.Zone!.Categories.Select(c => c.Name).ToList(),
            })
            .ToListAsync()
            .ConfigureAwait(false);

        return locations.ToDictionary(l => l.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Projection holding only the item columns the accuracy filters and rows read.
    /// </summary>
    private sealed class CountedItem
    {
        public int Id { get; set; }

        public string? ItemDescription { get; set; }

        public string? Category { get; set; }

        public bool IsActive { get; set; }

        public string ItemNumber { get; set; } = string.Empty;
    }

    /// <summary>
    /// Projection of a location's zone name and the names of that zone's categories, used by the
    /// zone and zone-category filters.
    /// </summary>
    private sealed class CountedLocation
    {
        public string? Zone { get; set; }

        public string Name { get; set; } = string.Empty;

        public List<string> ZoneCategories { get; set; } = new();
    }
}
