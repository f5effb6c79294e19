/*
 * Flattens an item's bill of materials into leaf components. The root version comes either from
 * the item BOM service's active lookup or from loading a version by id. Its components are then
 * walked depth first. A non-phantom component is emitted with its quantity scaled by the product
 * of the phantom quantities above it, while a phantom is replaced by the components of its own
 * active version. A shared visited set and path detect cycles, and phantom lookups are cached for
 * the length of one resolve. The emitted rows are merged by item and returned with the root
 * version's id, output quantity and yield.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.ItemBoms;
using CYNOTIA.Mgr.Services.ItemBoms.Models;

namespace CYNOTIA.Mgr.Services.ItemBoms
{
    public class ResolveBomService : IResolveBomService
    {
        #region - fields

        private ManagerContext _db_;
        private IItemBomService _itemBomService_;

        #endregion


        public ResolveBomService(ManagerContext db, IItemBomService itemBomService)
        {
            _db_ = db;
            _itemBomService_ = itemBomService;
        }


        #region - Resolve

        public async Task<ErrorOr.ErrorOr<ResolvedBom>> ResolveAsync(int itemMasterId, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken = default)
        {
            // The facility and as-of time used here are also passed down for every phantom lookup,
            // so the whole tree is resolved against one point in time.
            var rootResult = await _itemBomService_.GetActiveAsync(itemMasterId, facilityId, asOfUtc, cancellationToken).ConfigureAwait(false);
            if (rootResult.IsError)
                return rootResult.Errors;

            return await ExpandRootAsync(rootResult.Value, facilityId, asOfUtc, cancellationToken).ConfigureAwait(false);
        }

        public async Task<ErrorOr.ErrorOr<ResolvedBom>> ResolveFromVersionAsync(Guid rootVersionId, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken = default)
        {
            var root = await LoadVersionAsync(rootVersionId, cancellationToken).ConfigureAwait(false);
            if (root is null)
                return ItemBomErrors.VersionNotFound(rootVersionId);

            return await ExpandRootAsync(root, facilityId, asOfUtc, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The root item starts in both visited and path, so a phantom that leads back to the root
        /// is reported as a cycle. The first error aborts the whole resolve, and any partial output
        /// is discarded.
        /// </summary>
        private async Task<ErrorOr.ErrorOr<ResolvedBom>> ExpandRootAsync(ItemBomVersion rootVersion, Guid? facilityId, DateTime asOfUtc, CancellationToken cancellationToken)
        {
            var rootItemMasterId = rootVersion.ItemBom.ItemMasterId;
            // This one cache is shared by every branch of a single resolve, so a phantom used in
            // several places is looked up once.
            var phantomBomCache = new Dictionary<int, ItemBomVersion>();
            var visited = new HashSet<int> { rootItemMasterId };
            var path = new List<int> { rootItemMasterId };
            var output = new List<ResolvedBomComponent>();

            foreach (var component in rootVersion.Components)
            {
                var expansion = await ExpandComponentAsync(component, decimal.One, facilityId, asOfUtc, visited, path, phantomBomCache, output, cancellationToken).ConfigureAwait(false);
                if (expansion.IsError)
                    return expansion.Errors;
            }

            var merged = MergeDuplicates(output);
            return new ResolvedBom(rootItemMasterId, facilityId, rootVersion.Id, rootVersion.OutputQuantity, rootVersion.Yield, merged);
        }

        /// <summary>
        /// The ItemBom include is required because ExpandRootAsync reads ItemBom.ItemMasterId.
        /// Components and substitutes load through a split query.
        /// </summary>
        private async Task<ItemBomVersion?> LoadVersionAsync(Guid versionId, CancellationToken cancellationToken)
        {
            return await _db_.ItemBomVersions
                .AsNoTracking()
                .Include(v => v.ItemBom)
                .Include(v => v.Components)
                    .ThenInclude(c => c.Substitutes)
                .AsSplitQuery()
                .FirstOrDefaultAsync(v => v.Id == versionId, cancellationToken)
                .ConfigureAwait(false);
        }

        private async Task<ErrorOr.ErrorOr<ErrorOr.Success>> ExpandComponentAsync(
            ItemBomComponent component,
            decimal multiplier,
            Guid? facilityId,
            DateTime asOfUtc,
            HashSet<int> visited,
            List<int> path,
            Dictionary<int, ItemBomVersion> phantomBomCache,
            List<ResolvedBomComponent> output,
            CancellationToken cancellationToken)
        {
            // For example, phantom quantity 2 holding phantom quantity 3 holding a part of
            // quantity 4 gives a multiplier of 6 and an emitted quantity of 24. The scrap factor
            // is not scaled.
            if (!component.IsPhantom)
            {
                output.Add(new ResolvedBomComponent(
                    component.ItemMasterId,
                    component.Quantity * multiplier,
                    component.ScrapFactor,
                    component.OperationSequence,
                    component.Substitutes
                        .OrderBy(s => s.Priority)
                        .Select(s => new ResolvedBomSubstitute(s.SubstituteItemMasterId, s.Priority, s.SubstitutionRatio))
                        .ToList()));

                return ErrorOr.Result.Success;
            }

            // Entries are removed in the finally block, so visited holds only the current chain.
            // The same phantom may appear in sibling branches, and only a repeat along one chain
            // counts as a cycle. For example, path [10, 20] with phantom 10 reports [10, 20, 10].
            if (visited.Contains(component.ItemMasterId))
            {
                var cycle = path.Concat(new[] { component.ItemMasterId }).ToArray();
                return ItemBomErrors.PhantomCycle(cycle);
            }

            // A phantom with no active version fails the resolve rather than being skipped.
            var nestedBom = await GetPhantomActiveBomAsync(component.ItemMasterId, facilityId, asOfUtc, phantomBomCache, cancellationToken).ConfigureAwait(false);
            if (nestedBom is null)
                return ItemBomErrors.PhantomComponentMissingActiveBom(component.ItemMasterId);

            var nestedMultiplier = multiplier * component.Quantity;

            // The finally block undoes both additions on success and on early error returns, so
            // siblings see the parent's chain.
            visited.Add(component.ItemMasterId);
            path.Add(component.ItemMasterId);
            try
            {
                foreach (var child in nestedBom.Components)
                {
                    var childResult = await ExpandComponentAsync(child, nestedMultiplier, facilityId, asOfUtc, visited, path, phantomBomCache, output, cancellationToken).ConfigureAwait(false);
                    if (childResult.IsError)
                        return childResult.Errors;
                }
            }
            finally
            {
                visited.Remove(component.ItemMasterId);
                path.RemoveAt(path.Count - 1);
            }

            return ErrorOr.Result.Success;
        }

        private async Task<ItemBomVersion?> GetPhantomActiveBomAsync(
            int itemMasterId,
            Guid? facilityId,
            DateTime asOfUtc,
            Dictionary<int, ItemBomVersion> cache,
            CancellationToken cancellationToken)
        {
            // A failed lookup is stored as null, so it is not retried within the same resolve. The
            // errors from the lookup are collapsed into that null.
            if (cache.TryGetValue(itemMasterId, out var cached))
                return cached;

            var result = await _itemBomService_.GetActiveAsync(itemMasterId, facilityId, asOfUtc, cancellationToken).ConfigureAwait(false);
            var value = result.IsError ? null : result.Value;
            cache[itemMasterId] = value!;
            return value;
        }

        /// <summary>
        /// Rows are grouped by item. Quantities are summed, the largest scrap factor and the
        /// smallest non-null operation sequence are kept, and substitutes come from the first row
        /// in output order. For example, rows of 24 and 6 with scrap 0.02 and 0.05 and operations
        /// 30 and none give 30, 0.05 and 30.
        /// </summary>
        private static IReadOnlyList<ResolvedBomComponent> MergeDuplicates(IReadOnlyList<ResolvedBomComponent> raw)
        {
            // An empty list is returned unchanged.
            if (raw.Count == 0)
                return raw;

            return raw
                .GroupBy(c => c.ItemMasterId)
                .Select(g =>
                {
                    var first = g.First();
                    var opSequences = g.Where(c => c.OperationSequence.HasValue).Select(c => c.OperationSequence!.Value);
                    return new ResolvedBomComponent(
                        g.Key,
                        g.Sum(c => c.EffectiveQuantity),
                        g.Max(c => c.ScrapFactor),
                        opSequences.Any() ? opSequences.Min() : (int?)null,
                        first.Substitutes);
                })
                .ToList();
        }

        #endregion
    }
}
