#pragma warning disable CS0618 // Type or member is obsolete

using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

[Obsolete("Only for old order management. Will be removed in a future version.")]
public class OrderDetail : KeyedBaseEntity
{
    /// <summary>
    /// A new line starts unsequenced (0), not picked, not packed, Available and Unverified, with
    /// Each as its unit. Callers that need other values must set them after construction.
    /// </summary>
    public OrderDetail()
    {
        Sequence = 0;
        PickStatus = PickStatus.NotPicked;
        PackStatus = PackStatus.NotPacked;
        Status = OrderDetailStatus.Available;
        VerifyStatus = OrderDetailVerifyStatus.Unverified;
        // The null! values only silence the nullable checks. OrderHeader and ItemMaster really are
        // null on a new instance until a caller assigns them, so code must not read them from a
        // fresh object.
        OrderHeader = null!;
        ItemMaster = null!;
        // The child collections start empty instead of null, so callers can add to them at once
        // without a null check.
        OrderDetailPicks = new HashSet<OrderDetailPick>();
        OrderDetailLotSerials = new HashSet<OrderDetailLotSerial>();
        ShippingBoxItems = new HashSet<ShippingBoxItem>();
        // UnitOfMeasure is obsolete but still gets a default here. This assignment is one reason
        // the file turns off the obsolete warning.
        UnitOfMeasure = UOM.Each;
    }

    #region scalar properties

    public int LineNumber { get; set; }
    public int Quantity { get; set; }

    public bool PickActive { get; set; }
    public PickStatus PickStatus { get; set; }
    public bool PackActive { get; set; }
    public PackStatus PackStatus { get; set; }
    public int Sequence { get; set; }
    public decimal LineValue { get; set; }
    public string? Notes { get; set; }
    public string? HostId { get; set; }
    public string? BundleNumber { get; set; }
    public bool HasOverflow { get; set; }
    public string? BgColor { get; set; }
    public string? FgColor { get; set; }
    public string? PickedBy { get; set; }
    public string? PackedBy { get; set; }
    public DateTime? PickingStartedDateTime { get; set; }
    public DateTime? PickingCompletedDateTime { get; set; }
    public DateTime? PackingStartedDateTime { get; set; }
    public DateTime? PackingCompletedDateTime { get; set; }
    public DateTime? LastAllocationDateTime { get; set; }


    #endregion

    #region Relational Properties

    /// <summary>
    /// The required links pair a non-nullable int id with its navigation property. The optional
    /// links below pair a nullable id with a nullable navigation.
    /// </summary>
    public int OrderHeaderId { get; set; }
    public OrderHeader OrderHeader { get; set; }

    public int ItemMasterId { get; set; }
    public ItemMaster ItemMaster { get; set; }

    public int? PickLocationId { get; set; }
    public Location? PickLocation { get; set; }

    /// <summary>
    /// CurrentCart and PreviousCart both point at Cart through separate ids, so a line can refer to
    /// two different carts at the same time.
    /// </summary>
    public int? CurrentCartId { get; set; }
    public Cart? CurrentCart { get; set; }

    public int? PreviousCartId { get; set; }
    public Cart? PreviousCart { get; set; }

    public int? DeviceId { get; set; }
    public Device? Device { get; set; }

    public ICollection<OrderDetailPick> OrderDetailPicks { get; set; }
    public ICollection<OrderDetailLotSerial> OrderDetailLotSerials { get; set; }
    public ICollection<ShippingBoxItem> ShippingBoxItems { get; set; }

    #endregion


    #region Obsolete

    /// <summary>
    /// These members are marked obsolete but are still stored and set. Any use outside this class
    /// raises a compiler warning unless that code suppresses it too.
    /// </summary>
    [Obsolete]
    public OrderDetailStatus Status { get; set; }

    [Obsolete]
    public OrderDetailVerifyStatus VerifyStatus { get; set; }

    [Obsolete]
    public OrderDetailPrePickStatus PrePickStatus { get; set; }

    [Obsolete]
    public bool NeedsAllocation { get; set; }

    [Obsolete]
    public UOM UnitOfMeasure { get; set; }

    [Obsolete]
    public bool Printed { get; set; }

    [Obsolete]
    public PresentationColor Color { get; set; }

    [Obsolete]
    public int PresentationPriority { get; set; }

    [Obsolete]
    public int? HomeLocationId { get; set; }

    [Obsolete]
    public Location? HomeLocation { get; set; }

    [Obsolete]
    public int? VerifiedUserId { get; set; }

    [Obsolete]
    public User? VerifiedUser { get; set; }

    #endregion
}
#pragma warning restore CS0618
