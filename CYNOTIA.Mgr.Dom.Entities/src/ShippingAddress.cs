using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

/// <summary>
/// Postal address used as the to, from or billing address.
/// </summary>
public class ShippingAddress : UniqueKeyedBaseEntity
{
    // Package to: and from  contain the address of where to package is going by default (to), until overwritten. This address is embedded in the shipment or as a field in the order.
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
    /// <summary>
    /// Residential addresses may be rated differently by carriers.
    /// </summary>
    public bool ResidentialAddress { get; set; }
    
    // Used to validate that a address is correct with the a shipping rate partner. Initially defaulted to not validated
    // Once they have been validated (on address close or other operations only done once) then the status is set to one of the other options.
    public ShippingAddressValidationStatus ValidationStatus { get; set; }
    /// <summary>
    /// Holds the message from the validation step, if any.
    /// </summary>
    public string? ValidationMessage { get; set; }
}
