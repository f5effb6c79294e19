/*
 * Bundle component line: an item number that starts empty, and a quantity that defaults to zero.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Item bundles are replaced by ItemBom. Bundle import only feeds the legacy bundle catalog.")]
public class LegacyImportItemBundleItem
{
    public LegacyImportItemBundleItem()
    {
        ItemNumber = string.Empty;
    }

    public string ItemNumber { get; set; }
    public int Quantity { get; set; }
}
