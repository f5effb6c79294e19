using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition;

// Per-run lookups of the order-header sync (OrderManagementTransitionService), with only the
// members its pieces use.

/// <summary>Transition-derived tags already in the database, by value.</summary>
public sealed class TagCache(IEnumerable<Tag> tags)
{
    private readonly Dictionary<string, Tag> _byValue = tags.GroupBy(t => t.Value, StringComparer.Ordinal)
        .ToDictionary(g => g.Key, g => g.First(), StringComparer.Ordinal);

    public bool TryGet(string value, out Tag tag) => _byValue.TryGetValue(value, out tag!);

    public void Add(Tag tag) => _byValue.TryAdd(tag.Value, tag);
}

/// <summary>Legacy batch id to its pick ticket batch id and to its name.</summary>
public sealed class BatchCache(Dictionary<int, Guid> pickTicketBatchIdByLegacyBatchId, Dictionary<int, string> batchNameByLegacyBatchId)
{
    public IReadOnlyDictionary<int, Guid> PickTicketBatchIdByLegacyBatchId { get; } = pickTicketBatchIdByLegacyBatchId;
    public IReadOnlyDictionary<int, string> BatchNameByLegacyBatchId { get; } = batchNameByLegacyBatchId;
}

/// <summary>The bulk-pick and compartment-pick order process ids (null when missing).</summary>
public sealed record BatchOrderProcessMap(Guid? BulkId, Guid? CompartmentsId);

/// <summary>Lot and serial ids by number.</summary>
public sealed class LotSerialCache(IReadOnlyDictionary<string, int> lotsByNumber, IReadOnlyDictionary<string, int> serialsByNumber)
{
    public IReadOnlyDictionary<string, int> LotsByNumber { get; } = lotsByNumber;
    public IReadOnlyDictionary<string, int> SerialsByNumber { get; } = serialsByNumber;
}

/// <summary>Bundles (items with an active BOM) by item number and by component item set.</summary>
public sealed class BundleCache(Dictionary<string, BundleCache.BundleInfo> byItemNumber, Dictionary<string, List<BundleCache.BundleInfo>> byItemSet)
{
    public sealed record BundleInfo(int BundleItemMasterId, string? ItemNumber, Dictionary<int, decimal> PerKitQtyByComponentItemMasterId)
    {
        public BundleInfo(int bundleItemMasterId, Dictionary<int, decimal> perKit) : this(bundleItemMasterId, null, perKit) { }
    }

    public sealed record CompositionMatch(int BundleItemMasterId, int BundleQuantity);

    /// <summary>Key of a component item set: the ids ascending, comma-separated.</summary>
    public static string ItemSetKey(IEnumerable<int> itemMasterIds) => string.Join(",", itemMasterIds.Distinct().Order());

    public static string NormalizeKitCompositionCode(string itemNumber) => itemNumber.Trim().ToUpperInvariant();

    public BundleInfo? Resolve(string bundleNumber) => byItemNumber.GetValueOrDefault(NormalizeKitCompositionCode(bundleNumber));

    /// <summary>
    /// The bundle over exactly these items whose per-kit quantities divide the given quantities by
    /// one whole count; null when none does.
    /// </summary>
    public CompositionMatch? ResolveComposition(IReadOnlyDictionary<int, int> quantityByItem)
    {
        if (!byItemSet.TryGetValue(ItemSetKey(quantityByItem.Keys), out var candidates)) return null;
        foreach (var info in candidates)
        {
            var counts = quantityByItem.Select(kv => info.PerKitQtyByComponentItemMasterId.TryGetValue(kv.Key, out var per) && per > 0m ? kv.Value / per : -1m).Distinct().ToList();
            if (counts.Count == 1 && counts[0] > 0m && counts[0] == decimal.Truncate(counts[0]))
                return new CompositionMatch(info.BundleItemMasterId, (int)counts[0]);
        }
        return null;
    }
}

/// <summary>Outcome of BuildPickTicketDeepGraphAsync for one pick ticket.</summary>
public sealed class DeepGraphResult
{
    public bool Drift { get; set; }
    public bool ConsolidationCreated { get; set; }
    public bool OfStatusChanged { get; set; }
    public FulfillableConsolidation? Consolidation { get; set; }
    public OrderFulfillment? OrderFulfillment { get; set; }
}

/// <summary>Users of the mapped areas and legacy zones, and the user assignments already held.</summary>
public sealed class PartitionUserSyncState
{
    public Dictionary<int, List<int>> UsersByArea { get; init; } = [];
    public Dictionary<int, List<int>> UsersByLegacyZone { get; init; } = [];
    public Dictionary<int, Guid?> ZoneFacilityIds { get; init; } = [];
    public HashSet<(int UserId, Guid FacilityId)> HeldUserFacilities { get; init; } = [];
    public HashSet<(int UserId, int ZoneId)> HeldUserZones { get; init; } = [];
}
