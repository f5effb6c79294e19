/*
 * Records one pick made against a legacy order detail. It keeps the quantity, the batch and cart
 * labels in effect, when the pick happened, whether packing is complete, and an optional user. The
 * OrderDetail navigation starts as null! until a caller assigns it.
 */
#pragma warning disable CS0618 // Type or member is obsolete

using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Only for old order management. Will be removed in a future version.")]
public class OrderDetailPick : LegacyEntity
{
    public OrderDetailPick() =>
        OrderDetail = null!;

    public int Quantity { get; set; }

    [Obsolete]
    public UOM UOM { get; set; }

    public string BatchName { get; set; }

    public string? CartLabel { get; set; }

    public string? CartTypeName { get; set; }

    /// <summary>
    /// PackComplete is a per-pick flag, separate from the PackStatus field on the parent detail.
    /// Nothing here keeps the two in step.
    /// </summary>
    public bool PackComplete { get; set; }

    public DateTime PickedDateTime { get; set; }

    public int OrderDetailId { get; set; }

    public OrderDetail OrderDetail { get; set; }

    /// <summary>
    /// The user link is nullable, so a pick can be stored with no user attached.
    /// </summary>
    public int? UserId { get; set; }

    public User? User { get; set; }
}
#pragma warning restore CS0618
