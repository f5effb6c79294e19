/*
 * Maps one carrier service code and name to a shipment type under a carrier account, with enabled
 * and default flags, an optional weight limit in pounds and an optional transit-day estimate; null
 * leaves either of these unset.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingCarrierServiceMapping : UniqueKeyedBaseEntity
{
    public string ServiceCode { get; set; }
    public string ServiceName { get; set; }
    public ShipmentType ShipmentType { get; set; }
    public bool IsEnabled { get; set; }
    public bool IsDefault { get; set; }
    public decimal? MaxWeightLbs { get; set; }
    public int? EstimatedTransitDays { get; set; }
    public Guid CarrierAccountId { get; set; }
    public ShippingCarrierAccount CarrierAccount { get; set; }

    public ShippingCarrierServiceMapping()
    {
        ServiceCode = string.Empty;
        ServiceName = string.Empty;
        CarrierAccount = null!;
    }
}
