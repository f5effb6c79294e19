/*
 * Pending is 0, so an unset shipment status reads as Pending.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShipmentStatus
{
    Pending,      //0
    ReadyToShip,  //1
    Shipped,      //2
    Delivered,    //3
    Cancelled,    //4
    OnHold,       //5
    Error         //6
}
