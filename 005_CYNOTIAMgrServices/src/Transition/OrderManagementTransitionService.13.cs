using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;

using Mediator;

using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService : IOrderManagementTransitionService
{
    private async Task<List<CreatedAutoBundle>> AutoCreateMissingBundlesAsync(
        IQueryable<OrderHeader> headerScope,
        CancellationToken cancellationToken,
        Dictionary<string, List<BundleCache.BundleInfo>> byItemSet,
        Action<BundleCache.BundleInfo, string> index)
    {
        var compositions = await ScanMultiSkuCompositionsAsync(headerScope, cancellationToken).ConfigureAwait(false);

        // Deterministic order so brute-force pairs bundles with leftover lines consistently.
        var orderedCompositions = compositions
            .GroupBy(c => string.Join(",", c.Select(kvp => $"{kvp.Key}:{kvp.Value}")))
            .Select(g => g.First())
            .OrderBy(c => c.Values.Sum())
            .ToList();
        if (orderedCompositions.Count == 0)
            return new List<CreatedAutoBundle>();

        int autoNum = await NextAutoBundleNumberAsync(cancellationToken).ConfigureAwait(false);
        var pending = new List<(ItemMaster item, Dictionary<int, decimal> components)>();
        foreach (var composition in orderedCompositions)
        {
            var key = BundleCache.ItemSetKey(composition.Keys);
            // A composition counts as covered only when an existing bundle has the same item set
            // and the same quantity for every item, so {A:1,B:2} still gets a bundle if only
            // {A:1,B:1} exists.
            var existing = byItemSet.TryGetValue(key, out var infos) && infos.Any(info => info.ComponentQuantities.SetEquals(composition));
            // Skips a composition already queued in this run, so each distinct composition yields
            // one bundle.
            var alreadyPending = pending.Any(p => BundleCache.ItemSetKey(p.components.Keys) == key && p.components.SetEquals(composition));
            if (existing || alreadyPending) continue;

            var components = composition.ToDictionary(kvp => kvp.Key, kvp => (decimal)kvp.Value);
            // Numbers continue from the next free value and are padded to three digits, so 7
            // becomes BUND-AUTO-007.
            var bundleItem = BuildAutoBundleItem($"BUND-AUTO-{autoNum++:D3}", components);
            fku.ItemMasters.Add(bundleItem);
            pending.Add((bundleItem, components));
        }

        if (pending.Count == 0)
            return new List<CreatedAutoBundle>();

        // The lookup is updated only after the save succeeds, so a failed save leaves it
        // unchanged.
        await fku.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        foreach (var (bundleItem, components) in pending)
            index(new BundleCache.BundleInfo(bundleItem.Id, components), bundleItem.ItemNumber);

        var componentIds = pending.SelectMany(p => p.components.Keys).Distinct().ToList();
        var componentsById = await fku.ItemMasters.AsNoTracking()
            .Where(i => componentIds.Contains(i.Id))
            .Select(i => new { i.Id, i.ItemNumber, i.ItemDescription })
            .ToDictionaryAsync(i => i.Id, i => new { i.ItemNumber, i.ItemDescription }, cancellationToken)
            .ConfigureAwait(false);

        // Every component id must be found in the lookup above, or the indexer throws.
        return pending.Select(p => new CreatedAutoBundle(
            p.item.ItemNumber, p.item.ItemDescription, p.item.BundleSize, p.item.BundleUom,
            p.components.Select(kvp => new CreatedAutoBundle.Cpart(
                componentsById[kvp.Key].ItemNumber, kvp.Value, componentsById[kvp.Key].ItemDescription)).ToList()))
            .ToList();
    }

    private async Task ClearPickTicketBatchesAsync(CancellationToken cancellationToken)
    {
        // Runs as one database delete without loading batches, keeping any batch that a pick
        // ticket still references.
        await fku.PickTicketBatches
            .Where(b => !fku.PickTickets.Any(pt => pt.BatchId == b.Id))
            .ExecuteDeleteAsync(cancellationToken)
            .ConfigureAwait(false);
    }
}
