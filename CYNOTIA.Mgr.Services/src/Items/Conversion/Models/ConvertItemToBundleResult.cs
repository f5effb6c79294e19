/*
 * Holds the result of converting an item into a bundle: the item, its BOM version id if there is
 * one, the component count, and the order-line results.
 */
namespace CYNOTIA.Mgr.Services.Items.Conversion.Models;


public sealed class ConvertItemToBundleResult
{
    public bool DryRun { get; set; }

    public int ItemMasterId { get; set; }

    public string ItemNumber { get; set; } = string.Empty;

    public Guid? ItemBomVersionId { get; set; }

    public int ComponentCount { get; set; }

    /// <summary>
    /// This defaults to a new, empty result object, so it is present even when no order lines were
    /// processed.
    /// </summary>
    public BundleOrderLineResnapshotResult OrderLines { get; set; } = new();
}
