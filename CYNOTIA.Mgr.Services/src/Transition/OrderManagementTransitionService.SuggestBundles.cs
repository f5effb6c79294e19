/*
 * Turns scanned multi-SKU order compositions, each a map from component item id to quantity, into
 * bundle suggestions. Compositions are grouped by ReducedRatioSignature. Each group's composition
 * from GcdUnit is checked against existing bundles through a BundleCache, and component names come
 * from one no-tracking item query.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

public partial class OrderManagementTransitionService
{
    /// <summary>
    /// OrderCount is the number of scanned compositions in a group, so three orders that share a
    /// signature give one suggestion with OrderCount 3.
    /// </summary>
    public async Task<IReadOnlyList<BundleSuggestion>> SuggestBundlesAsync(
        CancellationToken cancellationToken = default)
    {
        // Step 1: scan the multi-SKU order compositions.
        List<Dictionary<int, int>> compositions =
            await ScanMultiSkuCompositionsAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
        // An empty scan returns before any bundle or item query runs.
        if (compositions.Count == 0)
        {
            return Array.Empty<BundleSuggestion>();
        }

        // Step 2: load the bundles that already exist, indexed by signature
        // and by component.
        (Dictionary<string, BundleCache.BundleInfo> bundlesBySignature,
            Dictionary<string, List<BundleCache.BundleInfo>> bundlesByComponentProject) =
            await LoadExistingBundlesAsync(cancellationToken).ConfigureAwait(false);
        BundleCache bundleCache = new BundleCache(bundlesBySignature, bundlesByComponentProject);
        // Inverts bundlesBySignature so that a match's BundleItemMasterId leads back to its
        // signature key; ToDictionary throws if two signatures share one bundle item id.
        Dictionary<int, string> bundleNumbersById = bundlesBySignature.ToDictionary(
            kv => kv.Value.BundleItemMasterId, kv => kv.Key);

        // Step 3: resolve component item ids to item numbers + descriptions.
        List<int> componentItemIds = compositions.SelectMany(c => c.Keys).Distinct().ToList();
        // Ids with no ItemMasters row are absent here, so their components get a null ItemNumber
        // and ItemDescription below.
        Dictionary<int, (string ItemNumber, string ItemDescription)> itemsById = await _context.ItemMasters
            .AsNoTracking()
            .Where(i => componentItemIds.Contains(i.Id))
            .Select(i => new { i.Id, i.ItemNumber, i.ItemDescription })
            .ToDictionaryAsync(i => i.Id, i => (i.ItemNumber, i.ItemDescription), cancellationToken)
            .ConfigureAwait(false);

        // Step 4: group identical compositions (reduced-ratio match) and emit
        // one suggestion per group.
        List<BundleSuggestion> suggestions = new List<BundleSuggestion>();
        foreach (List<Dictionary<int, int>> groupCompositions in compositions
                     .GroupBy(ReducedRatioSignature)
                     .Select(g => g.ToList()))
        {
            Dictionary<int, int> reducedSignature = GcdUnit(groupCompositions);
            // A null match leaves ExistingBundleItemNumber null, and so does a matched id missing
            // from bundleNumbersById, through GetValueOrDefault.
            BundleCache.CompositionMatch? match = bundleCache.ResolveComposition(reducedSignature);
            suggestions.Add(new BundleSuggestion
            {
                OrderCount = groupCompositions.Count,
                ExistingBundleItemNumber = match is null
                    ? null
                    : bundleNumbersById.GetValueOrDefault(match.BundleItemMasterId),
                Components = reducedSignature
                    .OrderBy(kv => kv.Key)
                    .Select(kv => new BundleSuggestionComponent
                    {
                        ItemMasterId = kv.Key,
                        ItemNumber = itemsById.TryGetValue(kv.Key, out var item)
                            ? item.ItemNumber
                            : null,
                        ItemDescription = itemsById.TryGetValue(kv.Key, out item)
                            ? item.ItemDescription
                            : null,
                        SuggestedQuantity = kv.Value
                    })
                    .ToList()
            });
        }

        // OrderByDescending is stable, so groups with equal OrderCount keep the order in which
        // GroupBy first met them.
        return suggestions.OrderByDescending(s => s.OrderCount).ToList();
    }
}
