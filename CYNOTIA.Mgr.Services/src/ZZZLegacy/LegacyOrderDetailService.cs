/*
 * Sums the quantities of open order lines per item from the EF Core context and returns them
 * wrapped in ErrorOr, with optional filtering by the order header's area. Each public method first
 * reads the app settings and returns a validation error unless order operations run from
 * WmsFusion. It then builds a query that drops packed or complete lines and lines whose header is
 * complete or in error, optionally also drops held headers, and groups the rest by item. The
 * breakdown method either reuses the per-item dictionary method or gathers the items' distinct
 * areas and passes them to a private helper. That helper groups by item and area and attaches area
 * names.
 */
using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using CYNOTIA.Mgr.Services.AppSetting;


namespace CYNOTIA.Mgr.Services.ZZZLegacy
{
    [Obsolete]
    public class LegacyOrderDetailService : ILegacyOrderDetailService
    {
        private readonly ManagerContext _db;
        /// <summary>
        /// Settings are fetched again on every public call, and nothing is cached in this class.
        /// </summary>
        private readonly IAppSettingsService _appSettingsService;

        public LegacyOrderDetailService(ManagerContext db, IAppSettingsService appSettingsService)
        {
            _db = db;
            _appSettingsService = appSettingsService;
        }

        /// <summary>
        /// Returns the total open order line quantity for this item.
        /// </summary>
        /// <returns>ErrorOr with the total open quantity.</returns>
        public async Task<ErrorOr<int>> GetTotalOpenOrderLineQtyForItemAsync(
            int itemId,
            bool excludeHeldFulfillments)
        {
            var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            // A null settings object also fails this check, because
            // null?.PerformOrderOperationsFrom yields null, which is not WmsFusion.
            if (settings?.PerformOrderOperationsFrom != TabletAppType.WmsFusion)
            {
                return Error.Validation("General.Validation", "This method is only available for fusion order management");
            }

            // A line counts as open only if neither the line nor its header has reached a finished
            // or error state, and every one of these conditions must hold.
            var query = _db.OrderDetails
                .Where(od => od.ItemMasterId == itemId
                    && od.Status != OrderDetailStatus.Packed
                    && od.Status != OrderDetailStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Error);

            if (excludeHeldFulfillments)
            {
                // The extra Where is combined with the first filter by AND, so held headers are
                // removed on top of the other exclusions.
                query = query.Where(od => od.OrderHeader.OrderStatus != LegacyOrderStatus.Hold);
            }

            // The filter fixes a single item, so there is at most one group. For lines with
            // quantities 3 and 5 the result is 8. With no matching lines FirstOrDefaultAsync gives
            // 0, so "no open lines" and "zero total" look the same to callers.
            return await query
                .GroupBy(od => od.ItemMasterId)
                .Select(g => g.Sum(od => od.Quantity))
                .FirstOrDefaultAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns all quantities of open order lines by the areas it falls within.
        /// </summary>
        public async Task<ErrorOr<int>> GetTotalOpenOrderLineQtyForItemByAreasAsync(
            int itemId,
            IEnumerable<int> areaIds,
            bool excludeHeldFulfillments)
        {
            var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (settings?.PerformOrderOperationsFrom != TabletAppType.WmsFusion)
            {
                return Error.Validation("General.Validation", "This method is only available for fusion order management");
            }

            // Lines whose header has no area are dropped before the cast, so the cast only sees
            // non-null values. An empty areaIds matches nothing, and the method then returns 0.
            var query = _db.OrderDetails
                .Where(od => od.ItemMasterId == itemId
                    && od.OrderHeader.AreaId != null
                    && areaIds.Contains((int)od.OrderHeader.AreaId)
                    && od.Status != OrderDetailStatus.Packed
                    && od.Status != OrderDetailStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Error);

            if (excludeHeldFulfillments)
            {
                query = query.Where(od => od.OrderHeader.OrderStatus != LegacyOrderStatus.Hold);
            }

            // Quantities from all the requested areas are added into one total for the item.
            return await query
                .GroupBy(od => od.ItemMasterId)
                .Select(g => g.Sum(od => od.Quantity))
                .FirstOrDefaultAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a dictionary mapping where the item id is the key and the value is the total quantity of open order lines for that item.
        /// </summary>
        /// <param name="itemIds">Item identifiers.</param>
        /// <param name="excludeHeldFulfillments">Filter out held order details.</param>
        /// <returns>Generic Dictionary of item id to total open quantity.</returns>
        public async Task<ErrorOr<Dictionary<int, int>>> GetTotalOpenOrderLineQtyForItemsAsync(
            IEnumerable<int> itemIds,
            bool excludeHeldFulfillments)
        {
            var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (settings?.PerformOrderOperationsFrom != TabletAppType.WmsFusion)
            {
                return Error.Validation("General.Validation", "This method is only available for fusion order management");
            }

            // Duplicate ids in itemIds do no harm, because Contains only tests membership.
            var query = _db.OrderDetails
                .Where(od =>
                    itemIds.Contains(od.ItemMasterId)
                    && od.Status != OrderDetailStatus.Packed
                    && od.Status != OrderDetailStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Error);

            if (excludeHeldFulfillments)
            {
                query = query.Where(od => od.OrderHeader.OrderStatus != LegacyOrderStatus.Hold);
            }

            // Each item appears once as a group key, so ToDictionaryAsync cannot hit a duplicate
            // key. Items with no open lines are missing from the dictionary rather than mapped to
            // 0.
            return await query
                .GroupBy(od => od.ItemMasterId)
                .Select(g => new
                {
                    g.Key,
                    OpenQty = g.Sum(od => od.Quantity)
                })
                .ToDictionaryAsync(
                g => g.Key,
                g => g.OpenQty).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a dictionary mapping where the item id is the key and the value is the total quantity of open order lines for that item filtered by the areas it falls within.
        /// </summary>
        /// <returns>Generic Dictionary of item id to total open quantity.</returns>
        public async Task<ErrorOr<Dictionary<int, int>>> GetTotalOpenOrderLineQtyForItemsByAreasAsync(
            IEnumerable<int> itemIds,
            IEnumerable<int> areaIds,
            bool excludeHeldFulfillments)
        {
            var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (settings?.PerformOrderOperationsFrom != TabletAppType.WmsFusion)
            {
                return Error.Validation("General.Validation", "This method is only available for fusion order management");
            }

            // An item with open lines in several of the requested areas gets a single summed
            // value, not one value per area.
            var query = _db.OrderDetails
                .Where(od =>
                    itemIds.Contains(od.ItemMasterId)
                    && od.OrderHeader.AreaId != null
                    && areaIds.Contains((int)od.OrderHeader.AreaId)
                    && od.Status != OrderDetailStatus.Packed
                    && od.Status != OrderDetailStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Error);

            if (excludeHeldFulfillments)
            {
                query = query.Where(od => od.OrderHeader.OrderStatus != LegacyOrderStatus.Hold);
            }

            return await query
                .GroupBy(od => od.ItemMasterId)
                .Select(g => new
                {
                    g.Key,
                    OpenQty = g.Sum(od => od.Quantity)
                })
                .ToDictionaryAsync(
                g => g.Key,
                g => g.OpenQty).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns a dictionary where the key is the item identifier and the value is a sum of quantities tied to an area identifier.
        /// </summary>
        public async Task<ErrorOr<Dictionary<int, List<OpenOrderLineQuantityFiltered>>>> GetTotalOpenOrderLineQtyForItemsByBreakdownAsync(
            IEnumerable<int> itemIds,
            bool byArea,
            bool excludeHeldFulfillments)
        {
            var settings = await _appSettingsService.GetSettingsAsync().ConfigureAwait(false);
            if (settings?.PerformOrderOperationsFrom != TabletAppType.WmsFusion)
            {
                return Error.Validation("General.Validation", "This method is only available for fusion order management");
            }

            // Starts empty so that the result is an empty dictionary when no branch adds entries.
            Dictionary<int, List<OpenOrderLineQuantityFiltered>> result = new();

            if (byArea)
            {
                // Area ids come from all of the items' lines, including closed ones, and include
                // null when any header has no area. Areas that have no open lines simply produce
                // no groups in the helper.
                var areaIds = await _db.OrderDetails
                    .Where(od => itemIds.Contains(od.ItemMasterId))
                    .Select(od => od.OrderHeader.AreaId)
                    .Distinct()
                    .ToArrayAsync().ConfigureAwait(false);

                // The private helper does no settings check of its own and relies on the check
                // above.
                result = await GetTotalOpenOrderLineQtyForItemsBrokenDownByAreaAsync(
                    itemIds,
                    areaIds,
                    excludeHeldFulfillments).ConfigureAwait(false);
            }
            else
            {
                // This call reads the settings and runs its check again, and any errors it returns
                // are passed through unchanged.
                var items = await GetTotalOpenOrderLineQtyForItemsAsync(itemIds, excludeHeldFulfillments).ConfigureAwait(false);

                if (items.IsError)
                {
                    return items.Errors;
                }

                foreach (var pair in items.Value)
                {
                    // Only Quantity is set here, so these entries carry no area information. Each
                    // list has exactly one element.
                    result.Add(
                        pair.Key,
                        new List<OpenOrderLineQuantityFiltered>(1) { new OpenOrderLineQuantityFiltered() { Quantity = pair.Value } });
                }
            }

            return result;
        }

        /// <summary>
        /// Serves as the composite grouping key for item and area. It does not override Equals, so
        /// the in-memory dictionary built from it compares keys by reference. The code only
        /// enumerates that dictionary and never looks keys up.
        /// </summary>
        private class ItemArea
        {
            public int? AreaId { get; set; }
            public int ItemMasterId { get; set; }
        }

        private async Task<Dictionary<int, List<OpenOrderLineQuantityFiltered>>> GetTotalOpenOrderLineQtyForItemsBrokenDownByAreaAsync(
            IEnumerable<int> itemIds,
            IEnumerable<int?> areaIds,
            bool excludeHeldFulfillments)
        {
            // OfType<int> drops the nulls. For example, [1, null, 1, 2] gives [1, 2], and
            // includeNullArea becomes true.
            var cleanedAreaIds = areaIds.OfType<int>().Distinct().ToArray();
            var includeNullArea = areaIds.Contains(null);

            // A line with no header area is kept only when null was among the requested areas.
            // Otherwise its area must be in cleanedAreaIds.
            var query = _db.OrderDetails
                .Where(od =>
                    itemIds.Contains(od.ItemMasterId)
                    && ((od.OrderHeader.AreaId != null && cleanedAreaIds.Contains((int)od.OrderHeader.AreaId))
                        || (includeNullArea && od.OrderHeader.AreaId == null))
                    && od.Status != OrderDetailStatus.Packed
                    && od.Status != OrderDetailStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Complete
                    && od.OrderHeader.OrderStatus != LegacyOrderStatus.Error);

            if (excludeHeldFulfillments)
            {
                query = query.Where(od => od.OrderHeader.OrderStatus != LegacyOrderStatus.Hold);
            }

            // Produces one summed quantity for each distinct pair of item and area, where a null
            // area forms its own group.
            var results = await query
                .GroupBy(od => new ItemArea
                {
                    AreaId = od.OrderHeader.AreaId,
                    ItemMasterId = od.ItemMasterId
                })
                .Select(g => new
                {
                    g.Key,
                    Quantity = g.Sum(od => od.Quantity)
                }).ToDictionaryAsync(
                g => g.Key,
                g => g.Quantity).ConfigureAwait(false);

            // Skips the Areas query when there are no real area ids. Null-area groups then get no
            // name.
            Dictionary<int, string> areaNames = cleanedAreaIds.Length == 0
                ? new Dictionary<int, string>()
                : await _db.Areas
                    .AsNoTracking()
                    .Where(a => cleanedAreaIds.Contains(a.Id))
                    .ToDictionaryAsync(a => a.Id, a => a.Name).ConfigureAwait(false);

            Dictionary<int, List<OpenOrderLineQuantityFiltered>> flattened = [];

            // Folds the pair totals into one list per item. Entries keep the order of the query
            // results and are not sorted.
            foreach (var result in results)
            {
                var key = result.Key;
                int? areaId = key.AreaId;

                if (!flattened.ContainsKey(key.ItemMasterId))
                {
                    flattened.Add(key.ItemMasterId,
                        [
                            new OpenOrderLineQuantityFiltered()
                            {
                                // AreaName stays null when the area id is null or has no matching
                                // row in Areas.
                                AreaId = areaId,
                                AreaName = areaId.HasValue && areaNames.TryGetValue(areaId.Value, out var areaName) ? areaName : null,
                                Quantity = result.Value
                            }
                        ]);
                }
                else
                {
                    flattened[key.ItemMasterId].Add(new OpenOrderLineQuantityFiltered()
                    {
                        AreaId = areaId,
                        AreaName = areaId.HasValue && areaNames.TryGetValue(areaId.Value, out var areaName) ? areaName : null,
                        Quantity = result.Value
                    });
                }
            }

            // Items with no open lines in the given areas have no key in the returned dictionary.
            return flattened;
        }
    }
}
