/*
 * Document categories; Other is 0, so unset values fall into Other.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum DocumentKind
{
    Other,
    PackingSlip,
    MasterPackingSlip,
    CommercialInvoice,
    CustomsDeclaration,
    ShippingLabel,
    ReturnLabel,
    BillOfLading
}
