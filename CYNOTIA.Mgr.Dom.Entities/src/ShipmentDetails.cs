using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Carrier, tracking and cost details of one shipment.
/// </summary>
public class ShipmentDetails : UniqueKeyedBaseEntity
{
    public ShipmentType ShipmentType { get; set; }// Not nullable
    public ShipmentStatus ShipmentStatus { get; set; }// Not nullable
    public string? ShippingCarrier { get; set; } // Free form
    public string? ShippingService { get; set; } // Free form
    public string? ShipMethod { get; set; } // Free form
    public bool SignatureRequired { get; set; }// Not nullable
    public bool RequireHazardousShipping { get; set; } // Not nullable
    public string? TrackingNumber { get; set; } // Free form
    public string? BOLNumber { get; set; }
    public string? ProNumber { get; set; }
    public string? StopNumber { get; set; }
    public DateTime? ShippedUtc { get; set; }
    /// <summary>
    /// Zero when no cost has been set; it is not null.
    /// </summary>
    public decimal TotalShippingCost { get; set; } // We may need to set the cost of each shipment
    public string? ShippingNotes { get; set; } // Free form - notes given at shipment creation to be included
    public string? ErrorMessage { get; set; }  // Free form - any errors we encounter when attempting to apply
    public Guid? ToAddressId { get; set; } // Nullable
    public ShippingAddress? ToAddress { get; set; }
    public Guid? FromAddressId { get; set; } // Nullable
    public ShippingAddress? FromAddress { get; set; }
    /// <summary>
    /// Null until one or more shipments are applied.
    /// </summary>
    public Guid? ShippingLabelId { get; set; } // Nullable - If and only if one or more shipments were applied
    public ShippingLabel? ShippingLabel { get; set; }
}
