/*
 * Records a quantity of one order detail placed in a legacy shipping box, with optional serial and
 * lot numbers and a unit of measure. The ShippingBox and OrderDetail properties have non-nullable
 * types but stay null until something assigns them, since null! only silences the nullable
 * warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Only for old order management. Will be removed in a future version.
/// </summary>
[Obsolete("Only for old order management. Will be removed in a future version.")]
public class ShippingBoxItem : LegacyEntity
{
    public int Quantity { get; set; }

    public string? SerialNumber { get; set; }
    public string? LotNumber { get; set; }
    public UOM UOM { get; set; }

    public int ShippingBoxId { get; set; }
    public ShippingBox ShippingBox { get; set; } = null!;

    public int OrderDetailId { get; set; }
    public OrderDetail OrderDetail { get; set; } = null!;

    public ShippingBoxItem()
    {
        ShippingBox = null!;
        OrderDetail = null!;
    }
}
