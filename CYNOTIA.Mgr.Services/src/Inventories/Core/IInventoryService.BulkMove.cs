using ErrorOr;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Core;

public partial interface IInventoryService
{
    /// <summary>
    /// Moves stock from each listed source to one destination and returns one completion record per
    /// source row moved.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<InvMoveComplete>>> BulkMoveInventoryAsync(BulkMoveInventory data);
}
