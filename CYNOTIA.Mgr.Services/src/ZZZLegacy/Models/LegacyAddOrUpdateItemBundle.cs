/*
 * Request shape for creating or updating an item bundle, listing component items and their
 * quantities under one bundle number.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete("Item bundles are replaced by ItemBom. Use CreateItemBom / UpdateDraftComponents in IItemBomService instead.")]
public class LegacyAddOrUpdateItemBundle
{
    public int Id { get; set; }

    public string BundleNumber { get; set; }

    public string Description { get; set; }

    public bool Enabled { get; set; }

    public List<LegacyAddOrUpdateItemBundleItem> Items { get; set; }

    /// <summary>
    /// Items starts as an empty list so components can be added without a null check; Description
    /// stays null.
    /// </summary>
    public LegacyAddOrUpdateItemBundle()
    {
        BundleNumber = string.Empty;
        Items = new List<LegacyAddOrUpdateItemBundleItem>();
    }
}
