/*
 * Import response subclass that adds a list of inventory rows.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportInventoryListResult : LegacyImportResponse
{
    public List<LegacyImportInventory> Inventories { get; set; }
}
