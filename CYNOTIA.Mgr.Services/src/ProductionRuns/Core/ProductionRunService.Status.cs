using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

/// <summary>
/// The interface members the other pieces leave out: cart supply and consumption deletion by
/// their interface names, the production destination, and the derived statuses of runs and lines.
/// </summary>
public partial class ProductionRunService
{
    /// <summary>
    /// The pick ticket's picks become cart supply through the work order's assembly consolidation;
    /// returns that consolidation's id.
    /// </summary>
    public Task<ErrorOr<Guid>> AttachCartSupplyAsync(Guid pickTicketId, string createdBy, CancellationToken cancellationToken = default) =>
        EnsureConsolidationFromPickTicketAsync(pickTicketId, createdBy, cancellationToken);

    public Task<ErrorOr<Success>> DeleteConsumptionAsync(Guid consumptionId, int? quantity, int? userId, string updatedBy, CancellationToken cancellationToken = default) =>
        ReleaseConsumptionAsync(consumptionId, cancellationToken, quantity, userId, updatedBy);

    public Task<ErrorOr<Success>> RecalculateStatusAsync(Guid runId, CancellationToken cancellationToken = default) =>
        RecalculateStatusesAsync(new[] { runId }, cancellationToken);

    /// <summary>
    /// Each line's AssemblyStatus follows what is produced on it (nothing, part, all); a Skipped
    /// line keeps its status. The run is Completed when every line that is not skipped is
    /// assembled, InProgress once anything is consumed or produced, and otherwise keeps Draft or
    /// Available, which planning sets (a run that loses all its activity goes back to Available).
    /// OnHold and Cancelled runs keep their status; their lines are still recalculated.
    /// </summary>
    public async Task<ErrorOr<Success>> RecalculateStatusesAsync(IEnumerable<Guid> runIds, CancellationToken cancellationToken = default)
    {
        // Empty ids are dropped and duplicates removed; ids with no run are skipped.
        var ids = runIds.Where(id => id != Guid.Empty).Distinct().ToList();
        if (ids.Count == 0)
        {
            return Result.Success;
        }

        var runs = await _db.ProductionRuns
            .Include(r => r.Lines)
            .Where(r => ids.Contains(r.Id))
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);
        if (runs.Count == 0)
        {
            return Result.Success;
        }

        var producedByLine = await _db.AssemblyProductions
            .Where(p => ids.Contains(p.ProductionRunLine.ProductionRunId))
            .GroupBy(p => p.ProductionRunLineId)
            .Select(g => new { LineId = g.Key, Produced = g.Sum(p => p.Quantity) })
            .ToDictionaryAsync(x => x.LineId, x => x.Produced, cancellationToken)
            .ConfigureAwait(false);

        var consumedLineIds = (await _db.AssemblyConsumptions
            .Where(c => ids.Contains(c.ProductionRunLine.ProductionRunId))
            .Select(c => c.ProductionRunLineId)
            .Distinct()
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false))
            .ToHashSet();

        var now = DateTime.UtcNow;
        foreach (var run in runs)
        {
            foreach (var line in run.Lines.Where(l => l.AssemblyStatus != AssemblyStatus.Skipped))
            {
                var produced = producedByLine.GetValueOrDefault(line.Id);
                var lineStatus = produced == 0 ? AssemblyStatus.NotAssembled
                    : produced >= line.Quantity ? AssemblyStatus.Assembled
                    : AssemblyStatus.PartiallyAssembled;
                if (lineStatus == line.AssemblyStatus)
                {
                    continue;
                }

                line.AssemblyStatus = lineStatus;
                line.AssemblyCompletedUtc = lineStatus == AssemblyStatus.Assembled ? now : null;
                line.UpdatedBy = "SYSTEM";
                line.UpdatedDateTime = now;
            }

            if (run.Status is ProductionRunStatus.OnHold or ProductionRunStatus.Cancelled)
            {
                continue;
            }

            var buildLines = run.Lines.Where(l => l.AssemblyStatus != AssemblyStatus.Skipped).ToList();
            var hasActivity = run.Lines.Any(l => producedByLine.ContainsKey(l.Id) || consumedLineIds.Contains(l.Id));
            var status = buildLines.Count > 0 && buildLines.All(l => l.AssemblyStatus == AssemblyStatus.Assembled)
                ? ProductionRunStatus.Completed
                : hasActivity ? ProductionRunStatus.InProgress
                : run.Status is ProductionRunStatus.InProgress or ProductionRunStatus.Completed ? ProductionRunStatus.Available
                : run.Status;
            if (status == run.Status)
            {
                continue;
            }

            run.Status = status;
            if (status is ProductionRunStatus.InProgress or ProductionRunStatus.Completed)
            {
                run.InProgressUtc ??= now;
            }
            run.CompletedUtc = status == ProductionRunStatus.Completed ? now : null;
            run.UpdatedBy = "SYSTEM";
            run.UpdatedDateTime = now;
        }

        await _db.SaveChangesAsync(cancellationToken).ConfigureAwait(false);

        return Result.Success;
    }

    /// <summary>
    /// The destination id when one is given, otherwise the location whose name matches the scan
    /// (trimmed, any case).
    /// </summary>
    private async Task<ErrorOr<int>> ResolveProductionDestinationAsync(RecordProductionRequest request, CancellationToken cancellationToken)
    {
        if (request.DestinationLocationId is int locationId)
        {
            var exists = await _db.Locations.AnyAsync(l => l.Id == locationId, cancellationToken).ConfigureAwait(false);
            return exists ? locationId : ProductionRunErrors.DestinationNotFound(locationId.ToString());
        }

        if (string.IsNullOrWhiteSpace(request.DestinationLocationScan))
        {
            return ProductionRunErrors.DestinationRequired;
        }

        var scan = request.DestinationLocationScan.Trim();
        var normalized = scan.ToUpper();
        var scanned = await _db.Locations.AsNoTracking()
            .Where(l => l.Name.ToUpper() == normalized)
            .Select(l => (int?)l.Id)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        return scanned is int id ? id : ProductionRunErrors.DestinationNotFound(scan);
    }
}
