/*
 * Records one shipping label generated for a set of shipment details: status, tracking number,
 * service code and name, label file format with an optional data URL, cost, error text and void
 * time, plus an optional link to the carrier account used.
 */
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ShippingLabel : UniqueKeyedBaseEntity
{
    public ShippingLabelStatus Status { get; set; }
    public string TrackingNumber { get; set; }
    public string ServiceCode { get; set; }
    public string ServiceName { get; set; }
    public string? DataUrl { get; set; }
    public ShippingLabelFileFormat LabelFormat { get; set; }
    /// <summary>
    /// TotalCost is a whole-number long rather than a decimal like the amounts elsewhere, and it is
    /// read together with CurrencyCode.
    /// </summary>
    public long TotalCost { get; set; }
    public string CurrencyCode { get; set; }
    public string? ExternalId { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime? VoidedUtc { get; set; }
    public Guid ShipmentDetailsId { get; set; }
    public ShipmentDetails ShipmentDetails { get; set; }
    public Guid? CarrierAccountId { get; set; }
    public ShippingCarrierAccount? CarrierAccount { get; set; }

    public ShippingLabel()
    {
        TrackingNumber = string.Empty;
        ServiceCode = string.Empty;
        ServiceName = string.Empty;
        CurrencyCode = string.Empty;
        ShipmentDetails = null!;
    }
}
