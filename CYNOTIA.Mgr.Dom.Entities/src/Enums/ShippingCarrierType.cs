/*
 * Carrier kinds, numbered 0 through 6 in declaration order.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingCarrierType
{
    Ups,
    FedEx,
    Usps,
    DhlExpress,
    DhlEcommerce,
    CanadaPost,
    Maersk,
}
