/*
 * Places a quantity of one fulfillable consolidation line into a shipping package, with optional
 * serial and lot numbers. Both parent references stay null until assigned, even though their types
 * are non-nullable.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingPackageItem : UniqueKeyedBaseEntity
{
    public int Quantity { get; set; }
    public string? SerialNumber { get; set; }
    public string? LotNumber { get; set; }
    public Guid ShippingPackageId { get; set; }
    public ShippingPackage ShippingPackage { get; set; }
    public Guid FulfillableConsolidationLineId { get; set; }
    public FulfillableConsolidationLine FulfillableConsolidationLine { get; set; }

    public ShippingPackageItem()
    {
        ShippingPackage = null!;
        FulfillableConsolidationLine = null!;
    }
}
