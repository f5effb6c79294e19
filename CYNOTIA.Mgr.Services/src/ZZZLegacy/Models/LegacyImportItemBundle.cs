/*
 * Import shape for a bundle: a number, an optional description, an enabled flag and a list of
 * component lines.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// Legacy import contract for bundle/kit definitions.
/// </summary>
[Obsolete("Item bundles are replaced by ItemBom. Bundle import only feeds the legacy bundle catalog.")]
public class LegacyImportItemBundle
{
    /// <summary>
    /// The number starts empty and Items starts as an empty list, while Description stays null
    /// unless set.
    /// </summary>
    public LegacyImportItemBundle()
    {
        BundleNumber = string.Empty;
        Items = [];
    }

    public string BundleNumber { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; }
    public List<LegacyImportItemBundleItem> Items { get; set; }
}
