/*
 * Describes one package within an order fulfillment, with much the same fields as the legacy
 * ShippingBox: dimensions, weights, tracking, status and shipped time. It also holds an optional
 * link to the template it was built from, and lists of packed items, documents and tags.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingPackage : UniqueKeyedBaseEntity
{
    public int PackageNumber { get; set; }
    public ShippingPackageStatus Status { get; set; }
    public bool IsActive { get; set; }
    public string? Label { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public string? Device { get; set; }
    public string? User { get; set; }
    public string? CreatedSource { get; set; }
    public decimal NetWeight { get; set; }
    /// <summary>
    /// Net and tare weight are kept as separate values and no gross total is stored, so callers
    /// have to add them together when they need one.
    /// </summary>
    public decimal TareWeight { get; set; }
    public string? WeightUnit { get; set; }
    public string? TrackingNumber { get; set; }
    public string? ShipmentStatus { get; set; }
    public DateTime? ShippedUtc { get; set; }
    public Guid OrderFulfillmentId { get; set; }
    public OrderFulfillment OrderFulfillment { get; set; }
    public Guid? ShippingPackageTemplateId { get; set; }
    public ShippingPackageTemplate? ShippingPackageTemplate { get; set; }
    public List<ShippingPackageItem> ShippingPackageItems { get; set; }
    public List<Document> Documents { get; set; }
    public List<Tag> Tags { get; set; }

    public ShippingPackage()
    {
        OrderFulfillment = null!;
        // All three lists start empty, so a new package can be filled without null checks.
        ShippingPackageItems = [];
        Documents = [];
        Tags = [];
    }
}
