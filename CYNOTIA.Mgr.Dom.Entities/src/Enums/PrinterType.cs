/*
 * Printer kinds: General 0, which is the default, and ZPL 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PrinterType
{
    General,
    ZPL
}
