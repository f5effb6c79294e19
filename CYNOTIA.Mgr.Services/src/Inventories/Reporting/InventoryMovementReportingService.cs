/*
 * Lists the stock-changing history entries in a date window and totals the units in and out. Each
 * record type belongs to exactly one of three fixed sets: inflows, outflows and moves. These sets
 * both filter the query and decide, for each row, which location column is From or To and which
 * total the quantity joins. Quantities are parsed from text per row, and text that is not a number
 * counts as zero.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting;

/// <summary>
/// Default implementation of IInventoryMovementReportingService, built from the stock-changing
/// entries of HistoryLog. Without dates the window is the last 30 days.
/// </summary>
public class InventoryMovementReportingService : IInventoryMovementReportingService
{
    /// <summary>
    /// Inflow types: the quantity adds to TotalUnitsIn, and Location1 becomes ToLocation.
    /// </summary>
    private static readonly HistoryLogRecordType[] _inTypes =
    [
        HistoryLogRecordType.PutComplete, HistoryLogRecordType.InventoryAdd, HistoryLogRecordType.ApiInventoryAdd,
        HistoryLogRecordType.ReceiveComplete, HistoryLogRecordType.PoPutawayComplete, HistoryLogRecordType.ReplenPut
    ];

    /// <summary>
    /// Outflow types: the quantity adds to TotalUnitsOut, and ToLocation stays null.
    /// </summary>
    private static readonly HistoryLogRecordType[] _outTypes =
    [
        HistoryLogRecordType.PullComplete, HistoryLogRecordType.InventoryRemoved, HistoryLogRecordType.ApiInventoryRemoved,
        HistoryLogRecordType.PickComplete, HistoryLogRecordType.ReplenPick
    ];

    /// <summary>
    /// Move types appear in the rows but add to neither total.
    /// </summary>
    private static readonly HistoryLogRecordType[] _moveTypes =
    [
        HistoryLogRecordType.MoveComplete, HistoryLogRecordType.InventoryMoved
    ];

    private readonly ManagerContext _db;

    public InventoryMovementReportingService(ManagerContext db)
    {
        _db = db;
    }

    public async Task<ErrorOr<InventoryMovementReport>> GetInventoryMovementAsync(ReportInventoryMovementFormData data)
    {
        // If only a start date is given, the end is now; a start later than now is then rejected.
        // If only an end date is given, the start is 30 days before it.
        var end = data.EndDate ?? DateTime.UtcNow;
        var start = data.StartDate ?? end.AddDays(-30);
        if (start > end)
            return Error.Validation("General.Validation", "Start date must not be later than end date.");

        // Joined into one array so EF can translate Contains into a single IN list.
        var types = _inTypes.Concat(_outTypes).Concat(_moveTypes).ToArray();
        var query = _db.HistoryLogs.AsNoTracking()
            .Where(h => types.Contains(h.Type) && h.RecordDateTime >= start && h.RecordDateTime <= end);

        var itemNumber = data.ItemNumber?.Trim().ToUpper();
        if (!string.IsNullOrEmpty(itemNumber))
            query = query.Where(h => h.ItemNumber != null && h.ItemNumber.ToUpper() == itemNumber);

        var location = data.Location?.Trim().ToUpper();
        if (!string.IsNullOrEmpty(location))
            query = query.Where(h => (h.Location1 != null && h.Location1.ToUpper() == location)
                                     || (h.Location2 != null && h.Location2.ToUpper() == location));

        var logs = await query.OrderBy(h => h.RecordDateTime).ToListAsync().ConfigureAwait(false);

        var report = new InventoryMovementReport { StartDate = start, EndDate = end };
        foreach (var h in logs)
        {
            // Qty1 that is null or not a number gives 0. Example: an InventoryAdd with Qty1 15 and
            // Qty2 10 reports 5. If Qty2 does not parse, the full 15 is kept.
            var quantity = int.TryParse(h.Qty1, out var q) ? q : 0;
            // ImportInventoryAsync writes InventoryAdd with Qty1 the new on-hand total and Qty2 the
            // prior one; the other writers put the quantity moved in Qty1.
            if (h.Type == HistoryLogRecordType.InventoryAdd && int.TryParse(h.Qty2, out var prior))
                quantity -= prior;
            // These two flags decide the location columns below and which total the quantity
            // joins.
            var isIn = _inTypes.Contains(h.Type);
            var isOut = _outTypes.Contains(h.Type);
            report.Rows.Add(new InventoryMovementRow
            {
                RecordDateTime = h.RecordDateTime,
                Type = h.Type,
                ItemNumber = h.ItemNumber,
                ItemDescription = h.ItemDescription,
                // Location1 is where stock came from for moves and outflows, and where it went for
                // inflows.
                FromLocation = isIn ? null : h.Location1,
                ToLocation = isIn ? h.Location1 : isOut ? null : h.Location2,
                Lot = h.Lot,
                Quantity = quantity,
                User = h.User,
                ReasonCode = h.ReasonCode
            });
            // The totals sum over every item in the window. A negative InventoryAdd difference
            // lowers TotalUnitsIn.
            if (isIn) report.TotalUnitsIn += quantity;
            if (isOut) report.TotalUnitsOut += quantity;
        }

        return report;
    }
}
