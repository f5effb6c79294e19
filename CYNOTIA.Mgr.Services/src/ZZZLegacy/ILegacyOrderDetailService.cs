/*
 * Declares open order line quantity totals for one item or many, optionally limited to area ids.
 * Multi-item results come back as int-keyed dictionaries. Every member requires
 * excludeHeldFulfillments.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete]
public interface ILegacyOrderDetailService
{
    Task<ErrorOr<int>> GetTotalOpenOrderLineQtyForItemAsync(int itemId, bool excludeHeldFulfillments);
    Task<ErrorOr<int>> GetTotalOpenOrderLineQtyForItemByAreasAsync(int itemId, IEnumerable<int> areaIds, bool excludeHeldFulfillments);
    Task<ErrorOr<Dictionary<int, int>>> GetTotalOpenOrderLineQtyForItemsAsync(IEnumerable<int> itemIds, bool excludeHeldFulfillments);
    Task<ErrorOr<Dictionary<int, int>>> GetTotalOpenOrderLineQtyForItemsByAreasAsync(IEnumerable<int> itemIds, IEnumerable<int> areaIds, bool excludeHeldFulfillments);
    /// <summary>
    /// Here each key maps to a list of OpenOrderLineQuantityFiltered values rather than one total,
    /// and areas are selected by a bool flag instead of an id list.
    /// </summary>
    Task<ErrorOr<Dictionary<int, List<OpenOrderLineQuantityFiltered>>>> GetTotalOpenOrderLineQtyForItemsByBreakdownAsync(IEnumerable<int> itemIds, bool byArea, bool excludeHeldFulfillments);
}
