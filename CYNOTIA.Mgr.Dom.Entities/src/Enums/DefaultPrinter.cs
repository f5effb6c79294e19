/*
 * Printer choice; None is 0, so an unset field reads as None.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum DefaultPrinter
{
    None,
    Printer1,
    Printer2,
}
