/*
 * Builds two in-memory lookups of bundle bills of materials with one read-only query. Each active
 * BOM whose item is a bundle becomes a BundleInfo with component quantities summed across all its
 * active versions. Bundles are indexed by item number and, separately, by a key built from their
 * component ids.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    // ── SourcingRecompute bundle load ────────────────────────────────────────────
    /// <summary>
    /// Loads the bundle state from the active assembly BOMs.
    /// Tuple: Item1 = parent lookup by FG item number; Item2 = parent lists keyed by component set.
    /// </summary>
    private async Task<(Dictionary<string, BundleCache.BundleInfo> Parents,
                        Dictionary<string, List<BundleCache.BundleInfo>> WithExactlyItems)>
        LoadBundleCacheAsync(CancellationToken cancellationToken = default)
    {
        // Components from every active version are flattened into one list per BOM row.
        var rows = await _db.ItemBoms
            .AsNoTracking()
            .Where(b => b.IsActive && b.ItemMaster.FulfillmentType == FulfillmentType.Bundle)
            .Select(b => new
            {
                ItemMasterId = b.ItemMasterId,
                ItemNumber   = b.ItemMaster.ItemNumber,
                Components   = b.Versions
                    .Where(v => v.Status == ItemBomVersionStatus.Active)
                    .SelectMany(v => v.Components)
                    .Select(c => new { c.ItemMasterId, c.Quantity })
                    .ToList()
            })
            .ToListAsync(cancellationToken)
            .ConfigureAwait(false);

        var parents         = new Dictionary<string, BundleCache.BundleInfo>(StringComparer.Ordinal);
        var withExactlyItems = new Dictionary<string, List<BundleCache.BundleInfo>>(StringComparer.Ordinal);

        foreach (var row in rows)
        {
            // Repeated component ids are summed; for example, two lines for item 7 with quantities
            // 2 and 3 become 7 → 5.
            var comps = new Dictionary<int, decimal>();
            foreach (var c in row.Components)
                comps[c.ItemMasterId] = comps.GetValueOrDefault(c.ItemMasterId) + c.Quantity;

            // A bundle with no active components is left out of both lookups.
            if (comps.Count == 0) continue;

            var bundle = new BundleCache.BundleInfo(row.ItemMasterId, comps);

            // When two rows share an item number, the first row loaded keeps the entry. Rows with
            // a null or empty number still reach the set index below.
            if (!string.IsNullOrEmpty(row.ItemNumber) && !parents.ContainsKey(row.ItemNumber))
                parents[row.ItemNumber] = bundle;

            // The key uses only component ids, not quantities, so bundles with the same items in
            // different amounts share one list.
            var key = BundleCache.ItemSetKey(comps.Keys);
            if (!withExactlyItems.TryGetValue(key, out var list))
                withExactlyItems[key] = list = new List<BundleCache.BundleInfo>();
            list.Add(bundle);
        }

        return (parents, withExactlyItems);
    }
}
