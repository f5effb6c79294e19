/*
 * Declares item master lookup and maintenance for legacy web APIs. Most outcomes come back as
 * LegacyImportResponse, but ImportAsync returns ErrorOr with an int and CheckForItemAsync returns
 * a LegacyItemCheckResult. LookupItemAsync finds items by item number string and may return null.
 */
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Items.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Enums;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

#pragma warning disable CS1591

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
///     This is used for legacy web APIs only.
/// </summary>
[Obsolete("This is used for legacy web APIs only.")]
public interface ILegacyItemService
{
    Task<ItemMaster?> LookupItemAsync(string itemNumber, bool track = false);
    Task<LegacyImportResponse> AddItemAsync(LegacyImportItemMaster itemMaster);
    Task<LegacyImportResponse> AddOrUpdateItemAsync(LegacyImportItemMaster itemMaster);
    /// <summary>
    /// foundItem lets a caller that already holds the matching ItemMaster, for example from
    /// LookupItemAsync, pass it in; it defaults to null.
    /// </summary>
    Task<LegacyImportResponse> DoUpdateItemAsync(LegacyImportItemMaster itemMaster, ItemMaster? foundItem = null);
    Task<LegacyImportResponse> UpdateItemAsync(LegacyImportItemMaster itemMaster);
    Task<LegacyImportResponse> DeleteItemAsync(int id, string updatedBy);
    Task<LegacyImportResponse> DeleteAllItemsAsync(string updatedBy);
    Task<LegacyItemCheckResult> CheckForItemAsync(string value);
    Task<ErrorOr<int>> ImportAsync(ImportItem data);
}
