/*
 * Carries the fields given when adding or updating a shipment: type and status, carrier, service
 * and ship method, signature and hazardous flags, tracking, BOLNumber, ProNumber and stop number,
 * cost, notes, and the to and from addresses. ShippedUtc may be null and nothing here validates
 * values.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Shared.Models;

public class AddOrUpdateShipmentDetails
{
    public ShipmentType ShipmentType { get; set; }
    public ShipmentStatus ShipmentStatus { get; set; }

    public string ShippingCarrier { get; set; }
    public string ShippingService { get; set; }

    public string ShipMethod { get; set; }

    public bool SignatureRequired { get; set; }
    public bool RequireHazardousShipping { get; set; }

    public string TrackingNumber { get; set; }

    public string BOLNumber { get; set; }
    public string ProNumber { get; set; }

    public string StopNumber { get; set; }
    public DateTime? ShippedUtc { get; set; }

    public decimal TotalShippingCost { get; set; }
    public string ShippingNotes { get; set; }

    public AddOrUpdateShippingAddress ToAddress { get; set; }
    public AddOrUpdateShippingAddress FromAddress { get; set; }
}
