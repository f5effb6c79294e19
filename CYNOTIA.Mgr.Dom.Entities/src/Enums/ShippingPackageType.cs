/*
 * Package shapes, with the same names and values as BoxType.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingPackageType
{
    Carton,
    Pouch,
    Envelope,
}
