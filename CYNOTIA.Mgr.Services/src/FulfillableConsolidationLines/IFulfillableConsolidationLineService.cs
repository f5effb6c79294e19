/*
 * Declares updating and deleting fulfillable consolidation lines and reading open line quantities
 * for one item, for several items keyed by item id, or for several items split into filtered
 * breakdown entries.
 */
using ErrorOr;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.FulfillableConsolidationLines.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidationLines;

public interface IFulfillableConsolidationLineService
{
    Task<ErrorOr<Success>> UpdateAsync(UpdateFulfillableConsolidationLine data);
    /// <summary>
    /// The quantity queries return plain values, not ErrorOr, so they have no error result.
    /// </summary>
    Task<int> GetTotalOpenLineQtyForItemAsync(int itemId);
    Task<Dictionary<int,int>> GetTotalOpenLineQtyForItemsAsync(IEnumerable<int> itemIds);
    Task<Dictionary<int,List<OpenConsolidationLineQuantityFiltered>>> GetTotalOpenLineQtyForItemsByBreakdownAsync(IEnumerable<int> itemIds);

    Task<ErrorOr<Success>> DeleteAsync(Guid lineId);
}
