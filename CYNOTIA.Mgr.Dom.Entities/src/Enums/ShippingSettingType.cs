/*
 * Shipping setting kinds, numbered from FromAddress at 0 to VoidLabel at 4.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingSettingType
{
    FromAddress,
    AddressValidation,
    OrderCreation,
    GenerateLabel,
    VoidLabel
}
