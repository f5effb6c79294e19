using ErrorOr;

using LinqKit;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using CYNOTIA.Cmn;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.Transition.Models;

namespace CYNOTIA.Mgr.Services.Transition
{
    public partial class OrderManagementTransitionService
    {
        /// <summary>
        /// Creates or updates pick-short records for order details whose boxed quantity
        /// falls below the ordered quantity and that are marked Short or Discrepancy.
        /// Each detail is matched to its consolidation line by (line number, item).
        /// Returns true when anything was added or changed.
        /// </summary>
        private async Task<bool> ReconcilePackShortsAsync(
            IReadOnlyList<OrderDetail> coalescedDetails,
            IReadOnlyDictionary<Guid, int> orderLineNumberByPtlId,
            FulfillableConsolidation consolidation,
            string updatedBy,
            CancellationToken cancellationToken)
        {
            var changed = false;

            // Only FulfillableConsolidationLine entries take part, so other line types are never
            // matched.
            var cLines = consolidation.Lines.OfType<FulfillableConsolidationLine>().ToList();

            // Lookup consolidation lines by orderLineNumber
            var consolidationLineLookup = BuildLineLookup(
                cLines,
                l => (orderLineNumberByPtlId.GetValueOrDefault(l.PickTicketLineId, l.LineNumber), l.ItemMasterId),
                nameof(FulfillableConsolidationLine),
                consolidation.Id);

            // Load existing short records for this consolidation's lines, keyed by PickTicketLineId
            var pickTicketLineIds = cLines.Select(l => l.PickTicketLineId).Distinct().ToList();
            // ToDictionary throws if two short records share a PickTicketLineId.
            var existingShorts = (await _db.PickTicketConsolidationLineShorts
                                    .Include(s => s.ShortsPerformed)
                                    .Include(s => s.ConsolidationLines)
                                    .Where(s => pickTicketLineIds.Contains(s.PickTicketLineId))
                                    .ToListAsync(cancellationToken).ConfigureAwait(false))
                                .ToDictionary(s => s.PickTicketLineId);

            foreach (var od in coalescedDetails)
            {
                // A detail with no box items is skipped outright, so a line that was never boxed
                // is not recorded as short here.
                if (od.ShippingBoxItems.Count == 0) continue;
                var covered = od.ShippingBoxItems.Sum(sbi => sbi.Quantity);
                // Example: ordered 10, boxed 4 + 3 gives shorted 3. Zero or negative means the
                // line is fully packed or over-packed.
                int shorted = od.Quantity - covered;
                if (shorted <= 0) continue;

                // Only Short or Discrepancy details count as real shorts.
                if (!(od.Status == OrderDetailStatus.Packed || od.VerifyStatus == OrderDetailVerifyStatus.Incorrect)) continue;

                // Details with no consolidation line under the same (line number, item) key are
                // left alone.
                if (!consolidationLineLookup.TryGetValue((od.LineNumber, od.ItemMasterId), out var cLine)) continue;

                // Create or update the legacy pick-short record to match the reconciled quantity
                if (!existingShorts.TryGetValue(cLine.PickTicketLineId, out var legacyShortRecord))
                {
                    legacyShortRecord = new PickTicketConsolidationLineShort
                    {
                        PickTicketLineId = cLine.PickTicketLineId,
                        ShortedQuantity = (int)shorted,
                        UpdatedBy = updatedBy,
                    };
                    legacyShortRecord.ConsolidationLines.Add(cLine);
                    _db.PickTicketConsolidationLineShorts.Add(legacyShortRecord);
                    // Storing the new record back means a second detail on the same pick-ticket
                    // line updates it instead of adding a second short row.
                    existingShorts[cLine.PickTicketLineId] = legacyShortRecord;
                    changed = true;
                }
                else
                {
                    // Only a real change in quantity touches UpdatedBy and UpdatedDateTime.
                    if (legacyShortRecord.ShortedQuantity != shorted)
                    {
                        legacyShortRecord.ShortedQuantity = (int)shorted;
                        legacyShortRecord.UpdatedBy = updatedBy;
                        legacyShortRecord.UpdatedDateTime = DateTime.UtcNow;
                        changed = true;
                    }

                    // Lines are compared by Id, so the same line loaded as a different instance is
                    // not linked twice.
                    if (!legacyShortRecord.ConsolidationLines.Any(l => l.Id == cLine.Id))
                    {
                        legacyShortRecord.ConsolidationLines.Add(cLine);
                        changed = true;
                    }
                }

                // The performed entry is written once, with the first shorted quantity. Later
                // changes to ShortedQuantity neither add nor adjust it.
                if (legacyShortRecord.ShortsPerformed.Count == 0)
                {
                    legacyShortRecord.ShortsPerformed.Add(new PickTicketConsolidationLineShortPerformed
                    {
                        ShortedQuantity = (int)shorted,
                        UpdatedBy = updatedBy,
                    });
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Pre-loads every Tag whose Value starts with one of the integration
        /// prefixes into the AsNoTracking tag cache, so per-row lookups become
        /// dictionary hits instead of per-row queries.
        /// </summary>
        private async Task<TagCache> PreloadTagCacheAsync(CancellationToken cancellationToken)
        {
            // Tags are loaded untracked, so edits to cached tags are not saved by
            // SaveChangesAsync.
            var tags = await _db.Tags.AsNoTracking()
                .Where(t =>
                    t.Value.StartsWith(_vendorNameTagPrefix) ||
                    t.Value.StartsWith(_eCommerceShopTagPrefix) ||
                    t.Value.StartsWith(_internalNotesTagPrefix) ||
                    t.Value.StartsWith(_giftMessageTagPrefix) ||
                    t.Value.StartsWith(_systemDefinedFieldTagPrefix) ||
                    t.Value.StartsWith(_integrationStatusTagPrefix))
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            return new TagCache(tags);
        }

        /// <summary>
        /// Pre-loads every existing bundle (kit) and creates any missing auto-bundles
        /// for composition signatures present in this run's orders. Bundles are
        /// indexed by ItemNumber and by their component item-set key; newly created
        /// bundles are added to both indexes.
        /// </summary>
        private async Task<(BundleCache Cache, List<CreatedAutoBundle> Created)> PreloadBundleCacheAsync(IQueryable<OrderHeader> headerScope, CancellationToken cancellationToken)
        {
            var (byItemNumber, byItemSet) = await LoadExistingBundlesAsync(cancellationToken).ConfigureAwait(false);

            // Create-if-missing: ensure every distinct composition signature in this
            // run has a corresponding bundle, and index each one that gets created.
            var created = await CreateMissingAutoBundlesAsync(
                byItemSet,
                (info, itemNumber) =>
                {
                    // Same indexing rules as LoadExistingBundlesAsync: the first bundle wins per
                    // item number, and every bundle is appended under its item-set key.
                    if (!string.IsNullOrEmpty(itemNumber) && !byItemNumber.ContainsKey(itemNumber))
                        byItemNumber[itemNumber] = info;
                    var key = BundleCache.ItemSetKey(info.PerKitQtyByComponentItemMasterId.Keys);
                    if (!byItemSet.TryGetValue(key, out var list))
                    {
                        list = new List<BundleCache.BundleInfo>();
                        byItemSet[key] = list;
                    }
                    list.Add(info);
                },
                headerScope,
                cancellationToken).ConfigureAwait(false);

            // Both dictionaries now hold the existing and the newly created bundles.
            return (new BundleCache(byItemNumber, byItemSet), created);
        }

        /// <summary>
        /// Loads every ItemMaster that qualifies as a bundle (ExplicitSerialization == false
        /// and an active, facility-independent ItemBom with an active version) and
        /// indexes them by ItemNumber and by composition signature.
        /// </summary>
        private async Task<(Dictionary<string, BundleCache.BundleInfo> ByItemNumber,
                            Dictionary<string, List<BundleCache.BundleInfo>> ByItemSet)> LoadExistingBundlesAsync(
            CancellationToken cancellationToken)
        {
            // Components come from the active versions of every BOM on the item, not only the
            // facility-independent BOM that qualified it.
            var rows = await _db.ItemMasters.AsNoTracking()
                .Where(i => !i.RequireSerialNumber)
                .Where(i => i.ItemBoms.Any(b => b.FacilityId == null && b.IsActive && b.Versions.Any(v => v.Status == ItemBomVersionStatus.Active)))
                .Select(i => new
                {
                    i.Id,
                    i.ItemNumber,
                    Components = i.ItemBoms
                        .SelectMany(b => b.Versions)
                        .Where(v => v.Status == ItemBomVersionStatus.Active)
                        .SelectMany(v => v.Components)
                        .Select(c => new { c.ItemMasterId, c.Quantity })
                        .ToList(),
                })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Item numbers match case-insensitively.
            var byItemNumber = new Dictionary<string, BundleCache.BundleInfo>(StringComparer.OrdinalIgnoreCase);
            var byItemSet = new Dictionary<string, List<BundleCache.BundleInfo>>();
            foreach (var row in rows)
            {
                // Quantities of the same component are summed across those versions, e.g. two
                // active versions with 2 of item 5 each give 5:4. Non-positive quantities are
                // dropped.
                var perKit = row.Components
                    .Where(c => c.Quantity > 0)
                    .GroupBy(c => c.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Sum(c => c.Quantity));
                // An item whose components all have non-positive quantities is not treated as a
                // bundle.
                if (perKit.Count == 0) continue;

                string? itemNumber = string.IsNullOrEmpty(row.ItemNumber)
                    ? null
                    : BundleCache.NormalizeKitCompositionCode(row.ItemNumber);

                var info = new BundleCache.BundleInfo(row.Id, itemNumber, perKit);

                // On a duplicate normalized item number the first bundle wins here, while
                // byItemSet keeps every bundle.
                if (!string.IsNullOrEmpty(itemNumber) && !byItemNumber.ContainsKey(itemNumber))
                    byItemNumber[itemNumber] = info;

                // The key covers component ids only, so bundles with the same items and different
                // quantities share one list.
                var key = BundleCache.ItemSetKey(perKit.Keys);
                if (!byItemSet.TryGetValue(key, out var list))
                {
                    list = new List<BundleCache.BundleInfo>();
                    byItemSet[key] = list;
                }
                list.Add(info);
            }
            return (byItemNumber, byItemSet);
        }

        /// <summary>
        /// Scans the orders in scope for multi-item compositions. Each order with at
        /// least two positive-quantity detail lines yields an item → quantity vector,
        /// and each single-quantity line that has other items in the same order yields
        /// a single-item entry. Compositions with the same reduced-ratio signature
        /// over the same item set are returned only once.
        /// </summary>
        private async Task<List<Dictionary<int, int>>> ScanMultiSkuCompositionsAsync(
            IQueryable<OrderHeader>? headerScope = null,
            CancellationToken cancellationToken = default)
        {
            var detailRows = await (headerScope ?? _db.OrderHeaders)
                .SelectMany(h => h.OrderDetails)
                .Select(d => new { d.OrderHeaderId, d.ItemMasterId, d.Quantity })
                .Where(r => r.Quantity > 0)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var compositions = new List<Dictionary<int, int>>();
            foreach (var group in detailRows.GroupBy(r => r.OrderHeaderId))
            {
                var details = group.ToList();
                var qtyPositiveIds = details.Where(d => d.Quantity > 0).Select(d => d.ItemMasterId).Distinct().ToList();

                // Signal (a): any item that appears with Quantity == 1 AND has ≥ 1 other item
                // in the same order.
                foreach (var d in details.Where(d => d.Quantity == 1))
                {
                    // Counts distinct other items, so an order holding only this item, on any
                    // number of lines, yields nothing.
                    var siblings = qtyPositiveIds.Count(id => id != d.ItemMasterId);
                    if (siblings == 0) continue;
                    // Every qualifying line adds {item:1}. Repeats across orders are removed by
                    // the dedupe below.
                    compositions.Add(new Dictionary<int, int> { [d.ItemMasterId] = 1 });
                }

                // Signal (b): any order with ≥ 2 detail lines produces a sweep vector.
                // Covers pre-coalesced/multi-order imports where each ItemMaster appears once.
                if (details.Count >= 2)
                {
                    // Lines repeating an ItemMasterId within one order are summed into one entry.
                    var vector = details.GroupBy(d => d.ItemMasterId).ToDictionary(g => g.Key, g => g.Sum(d => d.Quantity));
                    compositions.Add(vector);
                }
            }

            // Deduplicate: the same item set with the same reduced ratio is one composition,
            //   whatever its quantity multiplier.
            var signatures = new HashSet<string>(StringComparer.Ordinal);
            var unique = new List<Dictionary<int, int>>();
            foreach (var c in compositions)
            {
                // Exact signature with items ascending, e.g. {9:1, 5:2} gives "5:2,9:1".
                // Compositions are never empty here, so Aggregate always has an element to start
                // from.
                var key = c.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}:{kv.Value}").Aggregate((a, b) => $"{a},{b}");
                var unit = BundleCache.ItemSetKey(c.Keys);
                if (!signatures.Add(key)) continue;
                // Ratio dedupe keeps the first vector seen and does not reduce it. {5:6, 9:3} is
                // kept, and a later {5:2, 9:1} is dropped because both reduce to "5:2,9:1".
                if (unique.Any(u => BundleCache.ItemSetKey(u.Keys) == unit && ReducedRatioSignature(u) == ReducedRatioSignature(c))) continue;
                unique.Add(c);
            }

            return unique;
        }

        /// <summary>
        /// gcd-reduces an incoming sweep vector so its smallest representation is
        /// canonical. Prevents {A:6, B:3} from being a different signature than {A:2, B:1}.
        /// </summary>
        private static string ReducedRatioSignature(Dictionary<int, int> vector)
        {
            // Example: {5:6, 9:3} has gcd 3 and gives "5:2,9:1". A single item {5:4} gives "5:1".
            // Gcd never returns 0, so this never divides by zero.
            var divisor = vector.Values.Aggregate(Gcd);
            return string.Join(",",
                vector.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}:{kv.Value / divisor}"));
        }

        /// <summary>
        /// For each item of the first vector, takes the gcd of that item's quantity
        /// across all vectors. A single vector is returned with its quantities unchanged.
        /// </summary>
        private static Dictionary<int, int> GcdUnit(List<Dictionary<int, int>> vectors)
        {
            var unit = new Dictionary<int, int>();
            // vectors must be non-empty, and every vector must hold each key of the first, or the
            // indexer throws.
            foreach (var itemId in vectors[0].Keys)
                unit[itemId] = vectors.Select(v => v[itemId]).Aggregate(Gcd);
            return unit;
        }

        private static int Gcd(int a, int b)
        {
            a = Math.Abs(a); b = Math.Abs(b);
            // Euclid's loop: Gcd(6, 4) runs 6,4 then 4,2 then 2,0, giving 2.
            while (b != 0) { var t = b; b = a % b; a = t; }
            // Gcd(0, 0) returns 1, so callers dividing by the result never divide by zero.
            return a == 0 ? 1 : a;
        }

        /// <summary>
        /// Create-if-missing pass. For each distinct composition signature seen
        /// in this run whose item set has NO matching existing bundle, creates a bundle
        /// ItemMaster with that composition as its per-kit quantities and commits once.
        /// Each new bundle is then reported through <paramref name="index"/>.
        /// </summary>
        private async Task<List<CreatedAutoBundle>> CreateMissingAutoBundlesAsync(
            Dictionary<string, List<BundleCache.BundleInfo>> byItemSet,
            Action<BundleCache.BundleInfo, string> index,
            IQueryable<OrderHeader> headerScope,
            CancellationToken cancellationToken)
        {
            var created = new List<CreatedAutoBundle>();
            var kits = new List<ItemMaster>();

            // Detect compositions in this run first — no DB writes until a miss is found.
            var scan = await ScanMultiSkuCompositionsAsync(
                    headerScope,
                    cancellationToken)
                .ConfigureAwait(false);
            if (scan.Count == 0)
                return created;

            foreach (var signature in scan)
            {
                // Any existing bundle over the same item set counts as a match, whatever its
                // quantities.
                if (byItemSet.ContainsKey(BundleCache.ItemSetKey(signature.Keys))) continue;

                // GcdUnit on a single vector returns it unchanged, so the bundle uses the scanned
                // quantities. byItemSet is not updated until after the save, so two signatures
                // over the same item set with different ratios both create a bundle in this pass.
                var unit = GcdUnit([signature]);
                var composition = string.Join(",",
                    unit.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}:{kv.Value}"));
                var bundleName = $"BUND-{composition}";

                var kit = BuildAutoBundleItem(bundleName, unit.ToDictionary(kv => kv.Key, kv => (decimal)kv.Value));
                kit.UpdatedBy = "OPERATIONS";
                _db.ItemMasters.Add(kit);

                kits.Add(kit);
            }

            if (kits.Count == 0) return created;

            using var saveTtl = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(_DB_SAVE_CHANGES_TIMEOUT_SECONDS));
            var token = cancellationToken == default
                ? saveTtl.Token
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, saveTtl.Token).Token;
            // One save covers all new bundles. Their Ids exist only after it, which is why
            // indexing runs afterwards.
            await _db.SaveChangesAsync(token).ConfigureAwait(false);

            // The component items' numbers and descriptions for the report.
            var componentIds = kits.SelectMany(k => k.ItemBoms).SelectMany(b => b.Versions).SelectMany(v => v.Components).Select(c => c.ItemMasterId).Distinct().ToList();
            var componentItems = await _db.ItemMasters.AsNoTracking().Where(i => componentIds.Contains(i.Id))
                .ToDictionaryAsync(i => i.Id, cancellationToken).ConfigureAwait(false);
            foreach (var kit in kits)
            {
                // Quantities are read back from the in-memory BOM graph built by
                // BuildAutoBundleItem, without the positive-quantity filter the loader applies.
                var perKit = kit.ItemBoms
                    .SelectMany(b => b.Versions)
                    .Where(v => v.Status == ItemBomVersionStatus.Active)
                    .SelectMany(v => v.Components)
                    .GroupBy(c => c.ItemMasterId)
                    .ToDictionary(g => g.Key, g => g.Sum(c => c.Quantity));

                // Unlike LoadExistingBundlesAsync, the item number is indexed as stored, without
                // NormalizeKitCompositionCode.
                index(
                    new BundleCache.BundleInfo(kit.Id, kit.ItemNumber, perKit),
                    kit.ItemNumber);
                created.Add(new CreatedAutoBundle
                {
                    ItemNumber = kit.ItemNumber,
                    Components = perKit.Select(kv => new CreatedAutoBundleComponent { ItemNumber = componentItems[kv.Key].ItemNumber, ItemDescription = componentItems[kv.Key].ItemDescription ?? string.Empty, QuantityPerBundle = kv.Value }).ToList(),
                });
            }

            return created;
        }

        /// <summary>
        /// Builds an in-memory auto-bundle ItemMaster + Bom + BomVersion + BomComponents,
        /// ready for SaveChangesAsync. The item is active and non-inventory; the BOM has
        /// no facility; the single version is Active with output quantity 1 and yield 1.0.
        /// BomComponents are emitted in ascending ItemMasterId order with sequences from 1,
        /// no scrap, not optional and not phantom.
        /// </summary>
        private static ItemMaster BuildAutoBundleItem(string itemNumber, IReadOnlyDictionary<int, decimal> perKit)
        {
            var item = new ItemMaster
            {
                ItemNumber = itemNumber,
                ItemDescription = "Auto-generated transition bundle",
                CreatedSource = ItemCreatedSource.BundleTransition,
                FulfillmentType = FulfillmentType.Bundle,
                MakeBuyPolicy = MakeBuyPolicy.BuyOnly,
                IsActive = true,
                NonInventoryItem = true,
            };

            var bom = new ItemBom
            {
                FacilityId = null,
                IsActive = true
            };
            item.ItemBoms.Add(bom);

            var version = new ItemBomVersion
            {
                VersionNumber = 1,
                EffectiveFromUtc = DateTime.UtcNow,
                Status = ItemBomVersionStatus.Active,
                OutputQuantity = 1,
                Yield = 1.0m,
                Notes = string.Empty,
            };
            bom.Versions.Add(version);

            var sequence = 1;
            // Ascending ids give stable Sequence numbers, e.g. {9:1, 5:2} puts item 5 at 1 and
            // item 9 at 2.
            foreach (var (compItemId, perKitQty) in perKit.OrderBy(kv => kv.Key))
            {
                version.Components.Add(new ItemBomComponent
                {
                    Sequence = sequence++,
                    ItemMasterId = compItemId,
                    Quantity = perKitQty,
                    ScrapFactor = 0m,
                    IsOptional = false,
                    IsPhantom = false,
                    OperationSequence = null,
                });
            }

            return item;
        }

        // ItemMaster.ItemNumber, next BUND-AUTO-### integer. Queried fresh on each call;
        // no cached counter survives to collide with auto-bundles committed earlier.
        private async Task<int> NextAutoBundleNumberAsync(CancellationToken cancellationToken)
        {
            var existing = await _db.ItemMasters.AsNoTracking()
                .Where(i => i.ItemNumber.StartsWith("BUND-AUTO-"))
                .Select(i => i.ItemNumber)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var max = 0;
            foreach (var itemNumber in existing)
                if (int.TryParse(itemNumber.AsSpan("BUND-AUTO-".Length), out var n) && n > max) max = n;
            return max + 1;
        }

        private static System.Nullable<System.Guid> ResolveOrderProcessForHeader(
            OrderHeader header,
            BatchCache batchCache,
            System.Nullable<System.Guid> defaultOrderProcessId,
            BatchOrderProcessMap batchProcessMap)
        {
            // No legacy BatchId → no per-batch routing → default step for this run.
            if (header.BatchId == null || !batchCache.BatchNameByLegacyBatchId.TryGetValue(header.BatchId.Value, out var batchName) || string.IsNullOrWhiteSpace(batchName))
                return defaultOrderProcessId;

            // Every named batch not starting with _packOneBatchPrefix goes to COMPARTMENTS. The
            // prefix match ignores case.
            var targetId = batchName.StartsWith(_packOneBatchPrefix, System.StringComparison.OrdinalIgnoreCase)
                ? batchProcessMap.BulkId
                : batchProcessMap.CompartmentsId;

            // If the target process was not found, the run's default is used.
            return targetId ?? defaultOrderProcessId;
        }
    }
}
