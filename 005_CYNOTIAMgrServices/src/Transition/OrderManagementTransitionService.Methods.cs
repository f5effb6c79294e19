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
            var existingShorts = (await fku.PickTicketConsolidationLineShorts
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
                if (!(od.Status == OrderDetailStatus.Short || od.VerifyStatus == OrderDetailVerifyStatus.Discrepancy)) continue;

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
                    fku.PickTicketConsolidationLineShorts.Add(legacyShortRecord);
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
            var tags = await fku.Tags.AsNoTracking()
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
            var rows = await fku.ItemMasters.AsNoTracking()
                .Where(i => !i.ExplicitSerialization)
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
            IQueryable<OrderHeader> headerScope,
            CancellationToken cancellationToken)
        {
            var detailRows = await headerScope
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
                    // ToDictionary throws if one order has the same ItemMasterId on two lines, so
                    // this vector relies on coalesced details.
                    var vector = details.ToDictionary(d => d.ItemMasterId, d => d.Quantity);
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
        /// Suggests bundle compositions to an Admin/Operations user. This is
        /// intentionally read-only: callers may preview or tweak the suggestion before
        /// explicitly calling CreateBundleFromSuggestionAsync to materialize a bundle ItemMaster.
        /// The returned suggestion carries the comma-separated spec of component items
        /// and quantities plus an audit note.
        /// </summary>
        public async Task<IReadOnlyList<BundleSuggestion>> GetBundleSuggestionsAsync(
            CancellationToken cancellationToken = default)
        {
            var headerScope = fku.OrderHeaders
                .Include(h => h.OrderDetails).ThenInclude(d => d.ShippingBoxItems)
                .Where(h => h.Warehouse.WarehouseTypeId == 1)
                .Where(h => h.TransactionType.Id == (int)SaleTransactionType.Sale &&
                            h.TransactionType.IsActive);

            var multiSku = await ScanMultiSkuCompositionsAsync(
                    headerScope,
                    cancellationToken)
                .ConfigureAwait(false);

            // The digest is sorted so the signature does not depend on scan order.
            var scanDigest = multiSku.Select(ReducedRatioSignature).OrderBy(s => s).ToList();
            var signature = ComputeGlobalRecordSignature(
                [$"BUNDLE-SUGGESTION-V2={scanDigest.Count}"],
                scanDigest);

            // With no compositions a single placeholder with no components is still returned, so
            // callers never get an empty list.
            if (multiSku.Count == 0)
            {
                return [new BundleSuggestion(
                    $"BUND-SAMPLE{signature}",
                    0,
                    [],
                    $"0 candidate compositions for signature BUND-SAMPLE{signature}")];
            }

            // One composition → a single suggestion.
            if (multiSku.Count == 1)
            {
                // A single vector comes back unchanged, so {5:6, 9:3} is suggested as
                // BUND-5:6,9:3, not reduced to 5:2,9:1.
                var primitiveVector = GcdUnit(multiSku);
                var composition = string.Join(",",
                    primitiveVector.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}:{kv.Value}"));
                var bundleName = $"BUND-{composition}";
                // Components are parsed back from the spec, and each quantity stays as the text
                // after the colon. This lone suggestion carries index 1.
                return [new BundleSuggestion(
                    bundleName,
                    1,
                    composition.Split(',')
                        .Select(spec => spec.Trim())
                        .Where(spec => spec.Count(ch => ch == ':') == 1)
                        .Select(spec => new MaterializeBundleComponent(
                            int.Parse(spec[..spec.IndexOf(':')]),
                            spec[(spec.IndexOf(':') + 1)..]))
                        .ToList(),
                    $"Suggested bundle {bundleName} from 1 candidate composition for signature {signature}")];
            }

            // Multiple compositions → return independent suggestions so the caller
            // can pick, preview, and remix before materializing individually.
            var primitiveVectors = multiSku.Select(v => GcdUnit([v])).ToList();

            // Indexes are zero-based here, while the note shows them one-based.
            return primitiveVectors.Select((v, index) =>
            {
                var composition = string.Join(",",
                    v.OrderBy(kv => kv.Key).Select(kv => $"{kv.Key}:{kv.Value}"));
                var bundleName = $"BUND-{composition}";
                return new BundleSuggestion(
                    bundleName,
                    index,
                    composition.Split(',')
                        .Select(spec => spec.Trim())
                        .Where(spec => spec.Count(ch => ch == ':') == 1)
                        .Select(spec => new MaterializeBundleComponent(
                            int.Parse(spec[..spec.IndexOf(':')]),
                            spec[(spec.IndexOf(':') + 1)..]))
                        .ToList(),
                    $"Suggested bundle {bundleName} from candidate composition #{index + 1} of {multiSku.Count} found");
            }).ToList();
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
                kit.CreatedBy = "OPERATIONS";
                kit.UpdatedBy = "OPERATIONS";
                fku.ItemMasters.Add(kit);

                created.Add(new CreatedAutoBundle(kit, string.Empty));
            }

            if (created.Count == 0) return created;

            using var saveTtl = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(_DB_SAVE_CHANGES_TIMEOUT_SECONDS));
            var token = cancellationToken == default
                ? saveTtl.Token
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, saveTtl.Token).Token;
            // One save covers all new bundles. Their Ids exist only after it, which is why
            // indexing runs afterwards.
            await fku.SaveChangesAsync(token).ConfigureAwait(false);

            foreach (var entry in created)
            {
                var kit = entry.Kit;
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
                CreatedSource = ItemCreatedSource.OrderImport,
                FulfillmentType = FulfillmentType.Wholesale,
                MakeBuyPolicy = MakeBuyPolicy.Buy,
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
            var existing = await fku.ItemMasters.AsNoTracking()
                .Where(i => i.ItemNumber.StartsWith("BUND-AUTO-"))
                .Select(i => i.ItemNumber)
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var max = 0;
            foreach (var itemNumber in existing)
                if (int.TryParse(itemNumber.AsSpan("BUND-AUTO-".Length), out var n) && n > max) max = n;
            return max + 1;
        }

        /// <summary>
        /// Pre-loads the batch ID → name mapping for every legacy BatchId
        /// referenced by the orders in scope, filtered to the distinct batch ids
        /// present rather than loading the full batch table.
        /// </summary>
        private async Task<BatchCache> PreloadBatchCacheAsync(string updatedBy, IQueryable<OrderHeader> headerScope, CancellationToken cancellationToken)
        {
            var distinctBatchIds = await headerScope
                .Where(h => h.BatchId != null)
                .Select(h => h.BatchId!.Value)
                .Distinct()
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            var batchRecords = await fku.Batches.AsNoTracking()
                .Where(b => b.BatchId != null && distinctBatchIds.Contains(b.BatchId.Value))
                .Select(b => new { b.BatchId, b.Name })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Batches with a blank name are dropped, so their orders fall back to the default
            // process. ToDictionary throws if two batches share a BatchId.
            var batchNameByLegacyBatchId = batchRecords
                .Where(b => b.BatchId != null && !string.IsNullOrWhiteSpace(b.Name))
                .ToDictionary(
                    b => b.BatchId!.Value,
                    b => b.Name!);

            return new BatchCache(batchNameByLegacyBatchId);
        }

        /// <summary>
        /// Looks up the active BULK and COMPARTMENTS order processes used to route
        /// orders by batch name.
        /// </summary>
        private async Task<BatchOrderProcessMap> ResolveBatchOrderProcessMapAsync(CancellationToken cancellationToken)
        {
            // The cast to Guid? makes a missing process come back as null rather than Guid.Empty.
            var bulkId = await fku.OrderProcesses.AsNoTracking()
                .Where(opm => opm.DeletedBy == null && opm.IsActive && opm.Code == "BULK")
                .Select(opm => (System.Nullable<System.Guid>)opm.Id)
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            var compartmentsId = await fku.OrderProcesses.AsNoTracking()
                .Where(opm => opm.DeletedBy == null && opm.IsActive && opm.Code == "COMPARTMENTS")
                .Select(opm => (System.Nullable<System.Guid>)opm.Id)
                .FirstOrDefaultAsync(cancellationToken)
                .ConfigureAwait(false);

            return new BatchOrderProcessMap(bulkId, compartmentsId);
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

        /// <summary>
        /// Pre-loads every Lot and Serial referenced by the orders in scope, creating
        /// the missing ones. Lot natural key: (LotNumber, ItemMasterId, BusinessPartyId).
        /// Serial natural key: SerialNumber. Orders without LotNumber or SerialNumber
        /// contribute nothing.
        /// </summary>
        private async Task<LotSerialCache> PreloadLotSerialCacheAsync(string updatedBy, IQueryable<OrderHeader> headerScope, CancellationToken cancellationToken)
        {
            var lotRows = await headerScope
                .Where(h => h.LotNumber != null && h.LotNumber != "")
                .Select(h => new
                {
                    LotNumber = h.LotNumber!,
                    h.ItemMasterId,
                    h.BusinessPartyId,
                    h.OrderDateUtc,
                })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // The same lot appears many times across the run. Dedupe by natural key,
            // keeping the row with the earliest OrderDateUtc per key.
            var distinctLotRows = lotRows
                .GroupBy(r => (r.LotNumber, r.ItemMasterId, r.BusinessPartyId))
                .Select(g => g.OrderBy(r => r.OrderDateUtc).First())
                .ToList();

            var distinctLotNumbers = distinctLotRows.Select(r => r.LotNumber).Distinct().ToList();
            var existingLots = await fku.ItemMovementsLots.AsNoTracking()
                .Where(l => distinctLotNumbers.Contains(l.LotNumber))
                .Select(l => new
                {
                    l.LotNumber,
                    l.ItemMasterId,
                    l.BusinessPartyId,
                    l.Id
                })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // A lot number is inserted only when no existing lot has that number, whatever its
            // item or party. A number already used for another item gets no new row, and no key
            // for this row's item and party.
            var lotNumbersToInsert = distinctLotRows
                .Select(r => r.LotNumber)
                .Where(lotNumber => !existingLots.Any(l => string.Equals(l.LotNumber, lotNumber, System.StringComparison.Ordinal)))
                .Distinct()
                .ToList();

            // EnsureLotsAsync commits its own transaction, so new lots stay persisted even if
            // later steps of the run fail.
            var newLotIdsByNaturalKey = lotNumbersToInsert.Any()
                ? await EnsureLotsAsync(lotNumbersToInsert, updatedBy, cancellationToken)
                : new Dictionary<string, int>(System.StringComparer.Ordinal);

            // Where existing lots repeat one key, the first Id is used.
            var lotIdsByNaturalKey = existingLots
                .GroupBy(l => (l.LotNumber, l.ItemMasterId, l.BusinessPartyId))
                .ToDictionary(g => g.Key, g => g.First().Id);
            foreach (var kvp in newLotIdsByNaturalKey)
                lotIdsByNaturalKey[(kvp.Key, 0, 0)] = kvp.Value;

            var serialRows = await headerScope
                .Where(h => h.SerialNumber != null && h.SerialNumber != "")
                .Select(h => new { SerialNumber = h.SerialNumber!, h.ItemMasterId })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Same dedupe for serials, so the cache fill and the EnsureSerialsAsync
            // insert list both see each serial number once.
            var distinctSerialRows = serialRows
                .GroupBy(r => r.SerialNumber)
                .Select(g => g.First())
                .ToList();

            var distinctSerialNumbers = distinctSerialRows.Select(r => r.SerialNumber).Distinct().ToList();
            var existingSerials = await fku.ItemMovementsSerials.AsNoTracking()
                .Where(s => distinctSerialNumbers.Contains(s.SerialNumber))
                .Select(s => new { s.SerialNumber, s.Id })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // Serials are matched by number only, and ItemMasterId plays no part in the key.
            var serialNumbersToInsert = distinctSerialRows
                .Select(r => r.SerialNumber)
                .Where(serialNumber => !existingSerials.Any(s => string.Equals(s.SerialNumber, serialNumber, System.StringComparison.Ordinal)))
                .Distinct()
                .ToList();

            var newSerialIdsByNaturalKey = serialNumbersToInsert.Any()
                ? await EnsureSerialsAsync(serialNumbersToInsert, updatedBy, cancellationToken)
                : new Dictionary<string, int>(System.StringComparer.Ordinal);

            var serialIdsByNaturalKey = existingSerials
                .GroupBy(s => s.SerialNumber)
                .ToDictionary(g => g.Key, g => g.First().Id);
            // Ids of newly inserted serials replace any already held for the same number.
            foreach (var kvp in newSerialIdsByNaturalKey)
                serialIdsByNaturalKey[kvp.Key] = kvp.Value;

            return new LotSerialCache(lotIdsByNaturalKey, serialIdsByNaturalKey);
        }

        /// <summary>
        /// Inserts new ItemMovementsLot rows (LotProcessed = true — legacy lots are
        /// historical) and reads back their assigned IDs inside one transaction.
        /// </summary>
        private async Task<IReadOnlyDictionary<string, int>> EnsureLotsAsync(List<string> lotNumbers, string updatedBy, CancellationToken cancellationToken)
        {
            // SaveChangesAsync below persists every pending change on the context, not only these
            // lots, and all of it is committed in this transaction.
            fku.ItemMovementsLots.AddRange(lotNumbers.Select(lotNumber => new ItemMovementsLot
            {
                LotNumber = lotNumber,
                LotProcessed = true,
                UpdatedBy = updatedBy,
                CreatedDateTime = DateTime.UtcNow,
                UpdatedDateTime = DateTime.UtcNow
            }));

            await using var transaction = await fku.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            using var saveTtl = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(_DB_SAVE_CHANGES_TIMEOUT_SECONDS));
            var saveToken = cancellationToken == default
                ? saveTtl.Token
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, saveTtl.Token).Token;
            await fku.SaveChangesAsync(saveToken).ConfigureAwait(false);

            // The read-back matches by lot number only. ToDictionary throws if a number now has
            // more than one row.
            var ids = await fku.ItemMovementsLots
                .Where(l => lotNumbers.Contains(l.LotNumber))
                .Select(l => new { l.LotNumber, l.Id })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            // The commit uses the caller's token, not the save timeout.
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);

            return ids.ToDictionary(l => l.LotNumber, l => l.Id);
        }

        private async Task<IReadOnlyDictionary<string, int>> EnsureSerialsAsync(List<string> serialNumbers, string updatedBy, CancellationToken cancellationToken)
        {
            // As in EnsureLotsAsync, the save persists every pending change on the context, and
            // the read-back throws if a number has more than one row.
            fku.ItemMovementsSerials.AddRange(serialNumbers.Select(serialNumber => new ItemMovementsSerial
            {
                SerialNumber = serialNumber,
                Status = (int)SerialStatus.Normal,
                CreatedDateTime = DateTime.UtcNow,
                UpdatedDateTime = DateTime.UtcNow,
                UpdatedBy = updatedBy
            }));

            await using var transaction = await fku.Database.BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
            using var saveTtl2 = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(_DB_SAVE_CHANGES_TIMEOUT_SECONDS));
            var saveToken = cancellationToken == default
                ? saveTtl2.Token
                : CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, saveTtl2.Token).Token;
            await fku.SaveChangesAsync(saveToken).ConfigureAwait(false);

            var ids = await fku.ItemMovementsSerials
                .Where(s => serialNumbers.Contains(s.SerialNumber))
                .Select(s => new { s.SerialNumber, s.Id })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);

            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);

            return ids.ToDictionary(s => s.SerialNumber, s => s.Id);
        }
    }
}
