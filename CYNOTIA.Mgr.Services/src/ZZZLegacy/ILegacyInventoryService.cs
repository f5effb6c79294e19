/*
 * Declares inventory reads and writes for stock identified by a location id and an item master id.
 * The reads return either matching Inventory rows or one int quantity. The writes add, update,
 * adjust, move, delete or clear stock. Most operations come in pairs: one without a lot, and one
 * that also takes a lot. Writes report a bool, except the import overload of AddInventoryAsync,
 * which returns a LegacyImportResponse.
 */
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for <c>WMS Fusion</c> only.
/// </summary>
[Obsolete("This is used for WMS Fusion only.")]
public interface ILegacyInventoryService
{
    /// <summary>
    /// Both filters are nullable here, while the quantity reads below require concrete location and
    /// item ids.
    /// </summary>
    Task<List<Inventory>> GetInventoryAsync(int? locationId, int? itemMasterId);
    Task<List<Inventory>> GetInventoryAsync(int? locationId, int? itemMasterId, int? lotId);
    Task<int> GetInventoryQuantityAsync(int locationId, int itemMasterId);
    Task<int> GetInventoryQuantityAsync(int locationId, int itemMasterId, int lotId);
    Task<bool> DeleteAllInventoryAsync();
    Task<bool> DeleteInventoryAsync(int locationId, int itemMasterId, int quantity, bool emptyLocation = false);
    Task<bool> DeleteInventoryAsync(int locationId, int itemMasterId, int quantity, int lotId, bool emptyLocation = false);
    Task<bool> ClearInventoryAsync(int locationId, int itemMasterId);
    Task<bool> ClearInventoryAsync(int locationId, int itemMasterId, int lotId);
    Task<LegacyImportResponse> AddInventoryAsync(LegacyImportInventory inv);
    Task<bool> AddInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime);
    /// <summary>
    /// Add and adjust take the lot as a string, while the get, update, move, delete and clear
    /// overloads take an int lotId, so callers need the lot in the form each overload expects.
    /// </summary>
    Task<bool> AddInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, string lot);
    Task<bool> UpdateInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime);
    Task<bool> UpdateInventoryAsync(int locationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int lotId);
    /// <summary>
    /// Both move overloads put the optional emptyFromLocation flag last, after lotId in the lot
    /// overload, and it defaults to false when omitted.
    /// </summary>
    Task<bool> MoveInventoryAsync(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, bool emptyFromLocation = false);
    Task<bool> MoveInventoryAsync(int fromLocationId, int toLocationId, int itemMasterId, int quantity, int? userId, DateTime? createDateTime, int lotId, bool emptyFromLocation = false);
    Task<bool> AdjustInventoryAsync(int locationId, int itemMasterId, int newQuantity, int? userId, DateTime? createDateTime);
    Task<bool> AdjustInventoryAsync(int locationId, int itemMasterId, int newQuantity, int? userId, DateTime? createDateTime, string lot);
}
