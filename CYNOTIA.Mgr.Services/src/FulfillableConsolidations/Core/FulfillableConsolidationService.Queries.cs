/*
 * Reads consolidation data through the EF Core context in two shapes: a flat per-line rollup
 * grouped by consolidation id, and one consolidation loaded with its related entities. Neither
 * method saves changes.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities;
namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
{
    /// <summary>
    /// Each line of the requested consolidations is projected into a LineRollup inside the database
    /// query, then grouped in memory by ConsolidationId. The int? cast makes Sum over a line with
    /// no packs give null, which becomes 0. A line without a Short gets ShortedQuantity 0. Ids with
    /// no lines are absent from the lookup, and indexing them yields an empty sequence.
    /// </summary>
    public async Task<ILookup<Guid, LineRollup>> GetLineRollupsByConsolidationIdsAsync(
        IReadOnlyCollection<Guid> consolidationIds,
        CancellationToken cancellationToken = default) =>
        (await _db.FulfillableConsolidationLines
                .Where(l => consolidationIds.Contains(l.ConsolidationId))
                .Select(l => new LineRollup
                {
                    ConsolidationId = l.ConsolidationId,
                    LineId = l.Id,
                    ExpectedQuantity = l.Quantity,
                    // PackedQuantity = sum of the line's own Pack rows only
                    // (children), NOT sum of child lines.
                    PackedQuantity = l.Packs.Sum(p => (int?)p.Quantity) ?? 0,
                    ShortId = l.ShortId,
                    ShortedQuantity = l.Short != null ? l.Short.ShortedQuantity : 0,
                    PackStatus = l.PackStatus,
                    PackingStartedUtc = l.PackingStartedUtc,
                    PackingCompletedUtc = l.PackingCompletedUtc
                })
                .ToListAsync(cancellationToken).ConfigureAwait(false))!
            .ToLookup(r => r.ConsolidationId);
    /// <summary>
    /// Returns null when no consolidation matches. The as-casts let ThenInclude reach Packs and
    /// ShippingPackageItems on FulfillableConsolidationLine. Lines is included twice so that each
    /// of those two paths starts from it.
    /// </summary>
    public async Task<FulfillableConsolidation?> GetBreakdownAsync(
        Guid consolidationId,
        CancellationToken cancellationToken = default) =>
        await _db.FulfillableConsolidations
            .Include(c => c.Lines)
                .ThenInclude(l => (l as FulfillableConsolidationLine)!.Packs)
            .Include(c => c.Lines)
                .ThenInclude(l => (l as FulfillableConsolidationLine)!.ShippingPackageItems)
            .Include(c => c.PickTickets)
            .Include(c => c.OrderFulfillments)
                .ThenInclude(of => of.ShippingPackages)
            .FirstOrDefaultAsync(c => c.Id == consolidationId, cancellationToken)
            .ConfigureAwait(false);
}
