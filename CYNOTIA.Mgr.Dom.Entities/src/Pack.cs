/*
 * Records a quantity packed against one FulfillableConsolidationLine. It keeps an LPN number and
 * optional links to a lot, serial, shipping package, LPN activity, user and device. The
 * consolidation line is the only required relation.
 */
using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities;

public class Pack : UniqueKeyedBaseEntity
{
    public Pack()
    {
        // LpnNumber starts as an empty string rather than null. The required line navigation
        // starts as null! until assigned.
        LpnNumber = string.Empty;
        FulfillableConsolidationLine = null!;
    }

    public int Quantity { get; set; }

    public string LpnNumber { get; set; }

    public int? LotId { get; set; }

    public Lot? Lot { get; set; }

    public int? SerialId { get; set; }

    public Serial? Serial { get; set; }

    public Guid FulfillableConsolidationLineId { get; set; }

    public FulfillableConsolidationLine FulfillableConsolidationLine { get; set; }

    /// <summary>
    /// The shipping package id is nullable, so a pack can be stored without any package attached.
    /// </summary>
    public Guid? ShippingPackageId { get; set; }

    public ShippingPackage? ShippingPackage { get; set; }

    public Guid? LpnActivityId { get; set; }

    public LpnActivity? LpnActivity { get; set; }

    public int? UserId { get; set; }

    public User? User { get; set; }

    public int? DeviceId { get; set; }

    public Device? Device { get; set; }
}
