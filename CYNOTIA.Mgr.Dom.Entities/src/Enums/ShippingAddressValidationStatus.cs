/*
 * Address check states; NotValidated is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingAddressValidationStatus
{
    NotValidated,
    Validated,
    Error
}
