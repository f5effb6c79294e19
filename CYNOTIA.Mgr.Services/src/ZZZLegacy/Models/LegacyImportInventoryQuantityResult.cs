/*
 * Import response subclass that adds a single result quantity.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportInventoryQuantityResult : LegacyImportResponse
{
    public int ResultQuantity { get; set; }
}
