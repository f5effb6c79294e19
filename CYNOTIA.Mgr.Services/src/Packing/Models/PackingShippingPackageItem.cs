/*
 * One item packed into a shipping package, with its quantity, totals and any lot, serial and note
 * detail.
 */
namespace CYNOTIA.Mgr.Services.Packing.Models;

public class PackingShippingPackageItem
{
    public PackingShippingPackageItem()
    {
        ItemNumber = string.Empty;
        ItemDescription = string.Empty;
        ImageUrl = string.Empty;
        LotNumber = string.Empty;
        SerialNumber = string.Empty;
        DetailNote = string.Empty;
    }

    public Guid Id { get; set; }

    /// <summary>
    /// Points back to the owning PackingShippingPackage's Id.
    /// </summary>
    public Guid ShippingPackageId { get; set; }

    /// <summary>
    /// Ties the packed item to the consolidation line it fulfills.
    /// </summary>
    public Guid FulfillableConsolidationLineId { get; set; }

    public int ItemId { get; set; }

    public string ItemNumber { get; set; }

    public string ItemDescription { get; set; }

    public string ImageUrl { get; set; }

    public int Quantity { get; set; }

    public decimal TotalCube { get; set; }

    public decimal TotalWeight { get; set; }

    /// <summary>
    /// Lot and serial start empty for items without tracking, so readers need not test for null.
    /// </summary>
    public string LotNumber { get; set; }

    public string SerialNumber { get; set; }

    public string DetailNote { get; set; }

    /// <summary>
    /// True when this entry records a shortage rather than a full pack.
    /// </summary>
    public bool IsShort { get; set; }
}
