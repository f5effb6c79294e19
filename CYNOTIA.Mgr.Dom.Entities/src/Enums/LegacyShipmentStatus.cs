namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LegacyShipmentStatus
{
    /// <summary>
    /// The comments on each member state how far the shipment got, from validation to shipped.
    /// </summary>
    None, //NOT USED
    AddressValidated, //passed address validation
    AddressInvalid, //failed address validation
    ReadyForLabel, //passed and is ready for shipping label
    LabelFailed, //failed to create a shipping label with the carrier
    LabelReady, //shipping label generated using the carrier's api
    Shipped //transaction complete
}
