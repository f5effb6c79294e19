/*
 * Shipment kinds, numbered implicitly from None at 0 to LocalDelivery at 6.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShipmentType
{
    None,
    Parcel,
    WillCall,
    StorePickup,
    LTL,
    FTL,
    LocalDelivery
}
