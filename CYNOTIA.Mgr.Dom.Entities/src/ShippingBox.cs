/*
 * Models one legacy shipping box on an order header: its number, status, dimensions, weight,
 * tracking and shipped time, plus the items packed inside it. Each ShippingBoxItem points back to
 * a box and to an order detail, so the box ties order lines to one physical package. Because the
 * class is marked obsolete, any reference to it raises a compiler warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Only for old order management. Will be removed in a future version.
/// </summary>
[Obsolete("Only for old order management. Will be removed in a future version.")]
public class ShippingBox : LegacyEntity
{
    public int BoxNumber { get; set; }

    public ShippingBoxStatus Status { get; set; }

    public string? Label { get; set; }

    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }

    public string? Device { get; set; }
    public string? User { get; set; }
    public string? CreatedSource { get; set; }

    public decimal Weight { get; set; }
    public string? WeightUnit { get; set; }

    public string? TrackingNumber { get; set; }
    public string? ShipmentStatus { get; set; }
    public DateTime? ShippedDateTime { get; set; }

    public int OrderHeaderId { get; set; }
    public OrderHeader OrderHeader { get; set; } = null!;

    public int? BoxAttributesId { get; set; }
    public BoxConfig? BoxAttributes { get; set; }

    public ICollection<ShippingBoxItem> ShippingBoxItems { get; set; }

    public ShippingBox()
    {
        OrderHeader = null!;
        // The item set starts empty rather than null, so callers can add to it or enumerate it
        // without a null check.
        ShippingBoxItems = new HashSet<ShippingBoxItem>();
    }
}
