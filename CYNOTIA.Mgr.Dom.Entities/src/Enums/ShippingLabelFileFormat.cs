/*
 * Label formats: Zpl 0, which is the default, Pdf 1 and Png 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ShippingLabelFileFormat
{
    Zpl,
    Pdf,
    Png
}
