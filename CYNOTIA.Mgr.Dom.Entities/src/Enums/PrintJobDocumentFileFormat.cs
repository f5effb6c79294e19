/*
 * File formats 0 to 3, then MD at 98 and Txt at 99.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PrintJobDocumentFileFormat
{
    Html,
    Pdf,
    Png,
    Jpg,
    MD = 98,
    Txt = 99
}
