/*
 * Records a lot number, a serial number or both, with a quantity, against one legacy order detail
 * through OrderDetailId. The navigation property starts as null! and stays null until a caller
 * assigns it.
 */
#pragma warning disable CS0618 // Type or member is obsolete

using CYNOTIA.Mgr.Dom.Entities.Abstract;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Only for old order management. Will be removed in a future version.")]
public class OrderDetailLotSerial : LegacyEntity
{
    public OrderDetailLotSerial() =>
        OrderDetail = null!;

    /// <summary>
    /// Both numbers are nullable, so a row can carry only a lot, only a serial, or neither.
    /// </summary>
    public string? LotNumber { get; set; }

    public string? SerialNumber { get; set; }

    public int Quantity { get; set; }

    public int OrderDetailId { get; set; }

    public OrderDetail OrderDetail { get; set; }
}
#pragma warning restore CS0618
