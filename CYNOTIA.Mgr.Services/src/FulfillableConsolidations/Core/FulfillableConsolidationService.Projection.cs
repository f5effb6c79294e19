using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.OrderFulfillments;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
{
    #region Projection

    // Project-from-PickTicket: carry per-line pack source (pack lineage), not shared aggregates.
    #region Line rollups (pack lineage)

    private async Task<ILookup<Guid, LineRollup>> LineRollupsByConsolidationAsync(IReadOnlyCollection<Guid> consolidationIds, CancellationToken cancellationToken)
    {
        // Loads each line's packed and shorted quantities in one query for all requested
        // consolidations, with no change tracking because the rows are only read. An empty id
        // collection yields an empty lookup.
        var lines = await _db.FulfillableConsolidationLines
            .AsNoTracking()
            .Where(l => consolidationIds.Contains(l.ConsolidationId))
            .Select(l => new LineRollup
            {
                ConsolidationId = l.ConsolidationId,
                LineId = l.Id,
                ExpectedQuantity = l.Quantity,
                PackedQuantity = l.Packs.Sum(p => p.Quantity),
                ShortId = l.ShortId,
                ShortedQuantity = l.ShortId == null ? 0 : l.Short!.ShortedQuantity,
                PackStatus = l.PackStatus,
                PackingStartedUtc = l.PackingStartedUtc,
                PackingCompletedUtc = l.PackingCompletedUtc
            })
            .ToListAsync(cancellationToken);

        // Consolidations with no lines get no group, and looking them up returns an empty sequence
        // rather than failing.
        return lines.ToLookup(x => x.ConsolidationId);
    }

    /// <summary>
    /// Per-line snapshot kept separate for each line, so expected, packed and shorted quantities
    /// are never pooled across lines.
    /// </summary>
    public sealed class LineRollup
    {
        public Guid ConsolidationId { get; set; }
        public Guid LineId { get; set; }
        public int ExpectedQuantity { get; set; }
        public int PackedQuantity { get; set; }
        public Guid? ShortId { get; set; }
        public int ShortedQuantity { get; set; }
        public PackStatus PackStatus { get; set; }
        public DateTime? PackingStartedUtc { get; set; }
        public DateTime? PackingCompletedUtc { get; set; }
    }

    #endregion

    #region Pick ticket lines (pick quantities by pick ticket line id)

    /// <summary>
    /// Lightweight projection of the PickTicket's <b>active fulfillable lines</b>
    /// — the one canonical surface for "what lines does this PT have". Only active lines
    /// with <c>PickedQuantity &gt; 0</c> are kept; that is what defines the
    /// consolidation's scope.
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

        /// <summary>
        /// User-assigned current cart on the picked line. When the materializer
        /// relates the OI to a Cart it prefers this over the PT-level
        /// <c>PickCartId</c> default.
        /// </summary>
        public int? CurrentCartId { get; set; }

        /// <summary>
        /// Informational: prior-cart id the original pick cycle pulled from
        /// (set by RebalanceCarts on Pre-Staged → Staged / Completed).
        /// </summary>
        public int? PreviousCartId { get; set; }
    }

    #endregion

    #endregion

    #region Metrics Refresh

    #endregion

    #region OrderFulfillments

    /// <summary>
    /// Reports only packs on lines whose pack source is active, and only those packs that are order
    /// fulfillments. Each one is tagged with the consolidation's order id. The sequence is lazy, so
    /// it reflects the lines and packs as they are when it is enumerated.
    /// </summary>
    private IEnumerable<OrderFulfillmentStateChange> CollectOrderFulfillmentStateChanges(FulfillableConsolidation dstConsolidation) => dstConsolidation
        .Lines.OfType<FulfillableConsolidationLine>().Where(l => l.PackActive && l.Packs.Count > 0)
        .SelectMany(l => l.Packs)
        .OfType<OrderFulfillment>()
        .Select(f => new OrderFulfillmentStateChange(f.Id, dstConsolidation.OrderId));

    #endregion
}
