/*
 * Records one receipt of goods against a legacy PoDetail: the quantity, lot or serial, unit of
 * measure, the user and device, and where the goods landed, either a location or a cart and
 * compartment. ApprovalStatus and Status are kept as two separate states. Putaway rows point back
 * here through PoDetailReceiptId.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
///     PO Detail Receipt
/// </summary>
[Obsolete("Deprecated in favor of new receiving structure. Will be removed in a future version.")]
public class PoDetailReceipt : LegacyEntity
{
    public PoDetailReceipt()
    {
        PoDetail = null!;
        // Unlike the header and detail collections, Putaways starts as null rather than empty, so
        // callers must null-check it before reading or adding putaways.
        Putaways = null;
    }

    public PoReceiptApprovalStatus ApprovalStatus { get; set; }

    public PoDetailReceiptStatus Status { get; set; }

    public string? LotNumber { get; set; }

    public string? SerialNumber { get; set; }

    public int ReceivedQuantity { get; set; }

    public bool IsActive { get; set; }

    public UOM UOM { get; set; }

    public DateTime? ReceivedDateTime { get; set; }

    public DateTime? ProductionDateTime { get; set; }

    public int PoDetailId { get; set; }

    public PoDetail PoDetail { get; set; }

    public int? ReceivedLocationId { get; set; }

    public Location? ReceivedLocation { get; set; }

    public int? ReceivedCartId { get; set; }

    public Cart? ReceivedCart { get; set; }

    public int? ReceivedCartCompartmentId { get; set; }

    public CartCompartment? ReceivedCartCompartment { get; set; }

    public int? ReceivedUserId { get; set; }

    public User? ReceivedUser { get; set; }

    public int? DeviceId { get; set; }

    public Device? Device { get; set; }

    public List<Putaway>? Putaways { get; set; }
}
