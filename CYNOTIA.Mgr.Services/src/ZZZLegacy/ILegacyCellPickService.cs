using ErrorOr;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Legacy cell-pick contract. Orders are assigned to cell groups by int id, and then the assigned
/// orders are batched by group.
/// </summary>
[Obsolete]
public interface ILegacyCellPickService
{
    /// <summary>
    /// Assigns orders to a cell group (for cell-pick allocation)
    /// </summary>
    Task<ErrorOr<Success>> AssignOrdersToCellGroupAsync(int cellGroupId, IEnumerable<int> orderIds);

    /// <summary>
    /// Unassigns orders from their cell groups
    /// </summary>
    Task<ErrorOr<Success>> UnassignOrdersFromCellGroupAsync(IEnumerable<int> orderIds);

    /// <summary>
    /// Batches cell-pick orders by their assigned group
    /// </summary>
    Task<ErrorOr<IEnumerable<int>>> BatchOrdersAsync(LegacyCellPickBatchOrders data);

    /// <summary>
    /// Gets orders eligible for cell batching
    /// </summary>
    Task<IEnumerable<int>> GetOrdersEligibleForCellGroupAsync(int cellGroupId, IEnumerable<int> orderIds);
}
