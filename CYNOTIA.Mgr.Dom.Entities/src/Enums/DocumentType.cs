/*
 * File formats numbered 0 (ZPL) through 10 (TIFF) by declaration order.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum DocumentType
{
    ZPL,
    DOC,
    PDF,
    TXT,
    HTML,
    JPG,
    PNG,
    GIF,
    BMP,
    ICO,
    TIFF
}
