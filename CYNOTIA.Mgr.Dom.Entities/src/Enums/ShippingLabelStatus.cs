/*
 * Label states; Active is 0, so an unset label reads as Active.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingLabelStatus
{
    Active,
    Voided,
    Error,
}
