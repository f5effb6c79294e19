/*
 * Declares the item-maintenance contract that callers use once an item already exists. It covers
 * an existence check, merges, bulk setters for per-item settings, deletion and assignable-location
 * setup. Every member is asynchronous and returns an ErrorOr value, so callers read both the
 * result and any failure from that value. Setters take a list of item ids and apply one value to
 * all of them.
 */
using ErrorOr;

using CYNOTIA.Mgr.Services.Items.Core.Models;
using CYNOTIA.Mgr.Services.Inventories.Core.Models;

namespace CYNOTIA.Mgr.Services.Items.Core;

public interface IItemService
{
    /// <summary>
    /// The item is identified by item number together with client, and the bool result is wrapped
    /// in ErrorOr, so "not found" (false) is kept apart from a failed lookup (error).
    /// </summary>
    Task<ErrorOr<bool>> ItemExistsAsync(string itemNumber, string client);

    // core
    Task<ErrorOr<Success>> MergeItemsAsync(MergeItemsWithNames data, string updatedBy);
    /// <summary>
    /// The merge has two overloads, one for name-based input and one for id-based input, and both
    /// record the updating user.
    /// </summary>
    Task<ErrorOr<Success>> MergeItemsAsync(MergeItemsWithIds data, string updatedBy);

    /// <summary>
    /// These bulk setters take one value for the whole id list. Where the value is a nullable int,
    /// as with reorder point, zone, location or case quantity, null is a valid argument.
    /// </summary>
    Task<ErrorOr<Success>> SetReplenishEnabledAsync(IReadOnlyList<int> itemIds, bool enabled);
    Task<ErrorOr<Success>> SetReorderPointAsync(IReadOnlyList<int> itemIds, int? reorderPoint);
    Task<ErrorOr<Success>> SetRequireLotAsync(IReadOnlyList<int> itemIds, bool isRequired);
    Task<ErrorOr<Success>> SetRequireSerialAsync(IReadOnlyList<int> itemIds, bool isRequired);

    Task<ErrorOr<Success>> SetActiveAsync(IReadOnlyList<int> itemIds, bool active);
    Task<ErrorOr<Success>> SetCaseQuantityAsync(IReadOnlyList<int> itemIds, int? caseQuantity);

    Task<ErrorOr<Success>> SetPutawayZoneAsync(IReadOnlyList<int> itemIds, int? zoneId);
    Task<ErrorOr<Success>> SetReplenishmentZoneAsync(IReadOnlyList<int> itemIds, int? zoneId);

    Task<ErrorOr<Success>> SetHomeLocationAsync(IReadOnlyList<int> itemIds, int? locationId);
    Task<ErrorOr<Success>> SetPreferredPutawayLocationAsync(IReadOnlyList<int> itemIds, int? locationId);

    /// <summary>
    /// The location id here is not nullable, unlike the setters above. Clearing is a separate
    /// method that takes only the item ids.
    /// </summary>
    Task<ErrorOr<Success>> AddDedicatedLocationAsync(IReadOnlyList<int> itemIds, int locationId);

    Task<ErrorOr<Success>> ClearDedicatedLocationsAsync(IReadOnlyList<int> itemIds);

    /// <summary>
    /// These quantities are plain ints, so null cannot be passed. Callers must always supply a
    /// number.
    /// </summary>
    Task<ErrorOr<Success>> SetPickfaceMinQuantityAsync(IReadOnlyList<int> itemIds, int quantity);
    Task<ErrorOr<Success>> SetPickfaceMaxQuantityAsync(IReadOnlyList<int> itemIds, int quantity);
    Task<ErrorOr<Success>> SetCellMaxQuantityAsync(IReadOnlyList<int> itemIds, int quantity);
    Task<ErrorOr<Success>> SetFacilityMinQuantityAsync(IReadOnlyList<int> itemIds, int quantity);
    Task<ErrorOr<Success>> SetFacilityMaxQuantityAsync(IReadOnlyList<int> itemIds, int quantity);

    Task<ErrorOr<Success>> DeleteAsync(string itemNumber, string client, string updatedBy);
    Task<ErrorOr<Success>> DeleteAsync(int itemId, string updatedBy);
    /// <summary>
    /// An item can be deleted by item number plus client, by a single id, or by a sequence of ids.
    /// Every overload records the updating user.
    /// </summary>
    Task<ErrorOr<Success>> DeleteAsync(IEnumerable<int> itemIds, string updatedBy);

    /// <summary>
    /// Acts on a single item and a single location. The AssignableLocationType comes from the
    /// inventories models.
    /// </summary>
    Task<ErrorOr<Success>> SetAssignableLocationForItemAsync(int itemId, int locationId, AssignableLocationType locationType);
}
