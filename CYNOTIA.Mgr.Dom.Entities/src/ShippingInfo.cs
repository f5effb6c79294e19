/*
 * Collects the shipping details of a legacy order in one flat record: shipment type and status,
 * the address and its validation result, carrier choices and handling flags, reference numbers,
 * money totals, local pickup details, integration status and payload, and the printed shipping
 * documents. The class computes or checks none of these values; each is set from outside. Its
 * BoxConfig link points to the same BoxConfig type that ShippingBox uses for BoxAttributes.
 * Because the class is marked obsolete, any reference to it raises a compiler warning.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Only for old order management. Will be removed in a future version.
/// </summary>
[Obsolete("Only for old order management. Will be removed in a future version.")]
public class ShippingInfo : LegacyEntity
{
    public LegacyShipmentType ShipmentType { get; set; }
    public LegacyShipmentStatus ShipmentStatus { get; set; }
    public ShippingAddressValidationStatus AddressValidationStatus { get; set; }
    public string? AddressValidationMessage { get; set; }

    public string? ShipMethod { get; set; }
    public string? ShippingService { get; set; }
    public string? ShippingCarrier { get; set; }
    public bool SignatureRequired { get; set; }
    public bool ResidentialAddress { get; set; }
    public bool RequireHazardousShipping { get; set; }

    public string? Addressee { get; set; }
    public string? Company { get; set; }
    public string? Street1 { get; set; }
    public string? Street2 { get; set; }
    public string? Street3 { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? PostalCode { get; set; }
    public string? Country { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }

    public string? CustomerPoNumber { get; set; }
    public string? BOLNumber { get; set; }
    public string? ProNumber { get; set; }
    public string? StopNumber { get; set; }
    public string? ShippingNotes { get; set; }
    /// <summary>
    /// This is a single tracking string kept on the order, separate from the tracking number that
    /// each ShippingBox carries.
    /// </summary>
    public string? SingleBoxTrackingNumber { get; set; }

    /// <summary>
    /// The three totals are non-nullable decimals that default to 0, so an unset total cannot be
    /// told apart from a real zero.
    /// </summary>
    public decimal TotalValue { get; set; }
    public decimal TotalTax { get; set; }
    public decimal TotalShippingCost { get; set; }

    public DateTime? ShippedDateTime { get; set; }

    public string? GiftMessage { get; set; }

    public string? LocalPickupSpot { get; set; }
    public DateTime? LocalPickupDateTime { get; set; }

    public int? IntegrationStatusId { get; set; }
    public IntegrationStatus? IntegrationStatus { get; set; }

    public string? IntegrationMessage { get; set; }

    /// <summary>
    /// The payload is kept as plain text; nothing in this class parses or validates it.
    /// </summary>
    public string? IntegrationJsonBlob { get; set; }

    public string? ShippingSystem { get; set; }

    public string? ExternalShippingId { get; set; }

    public string? ExternalFulfillmentId { get; set; }

    public string? InternalField1 { get; set; }
    public string? InternalField2 { get; set; }
    public string? InternalField3 { get; set; }
    public string? InternalField4 { get; set; }

    public int? BoxConfigId { get; set; }
    public BoxConfig? BoxConfig { get; set; }

    public ICollection<PrintMessage>? ShippingDocuments { get; set; }

    public ShippingInfo()
    {
        // Although the property type is nullable, the constructor starts it as an empty set, so it
        // is null only if something assigns null later.
        ShippingDocuments = new HashSet<PrintMessage>();
    }
}
