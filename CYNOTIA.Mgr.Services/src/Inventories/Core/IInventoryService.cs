/*
 * Declares one part of a partial inventory service interface. It reads the quantity at a location
 * for an item and optional lot, adds, adjusts, imports and moves stock, and deletes at several
 * scopes, from all inventory down to one item lot at a location.
 */
using ErrorOr;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;

namespace CYNOTIA.Mgr.Services.Inventories.Core;

public partial interface IInventoryService
{
    /// <summary>
    /// lotId is nullable, and the quantity comes back as a plain int with no error channel.
    /// </summary>
    Task<int> GetInventoryQuantityAsync(int locationId, int itemId, int? lotId);

    Task<ErrorOr<int>> AddInventoryAsync(AddOrUpdateInventory data);

    Task<ErrorOr<Success>> AdjustInventoryAsync(AdjustInventory data);

    Task<ErrorOr<int>> ImportInventoryAsync(ImportInventory data);

    Task<ErrorOr<Success>> MoveInventoryAsync(MoveInventory data);

    /// <summary>
    /// Moving a whole location returns a list of InvMoveComplete records, and userId may be null.
    /// </summary>
    Task<ErrorOr<IReadOnlyList<InvMoveComplete> >> MoveLocationInventoryAsync(int srcLocId, int dstLocId, int? userId);

    Task<ErrorOr<Success>> DeleteAllInventoryAsync();

    Task<ErrorOr<Success>> DeleteAllInventoryAtLocationAsync(int locationId);

    Task<ErrorOr<Success>> DeleteAllInventoryForItemAtLocationAsync(int locationId, int itemId);

    /// <summary>
    /// This delete scope takes the lot as a lotNumber string rather than the int lotId used when
    /// reading quantities.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAllInventoryForItemLotAtLocationAsync(int locationId, int itemId, string lotNumber);

    Task<ErrorOr<Success>> DeleteInventoryAsync(DeleteInventory data);
}
