/*
 * One bundle component in a request, naming an item by integer id together with a quantity.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Item bundles are replaced by ItemBom. Use ItemBomComponent payloads in IItemBomService instead.")]
public class LegacyAddOrUpdateItemBundleItem
{
    public int ItemId { get; set; }

    public int Quantity { get; set; }
}
