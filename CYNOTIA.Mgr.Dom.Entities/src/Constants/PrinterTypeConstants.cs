/*
 * String constants for printer type values: Unused and Standard.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Constants;

public static class PrinterTypeConstants
{
    public const string Unused = "Unused";
    public const string Standard = "Standard";
}
