/*
 * Two string constants for printing purposes, each value equal to its own identifier.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Constants;

public static class LegacyPrintingPurposeNameConstants
{
    public const string Printer1 = "Printer1";
    public const string Printer2 = "Printer2";
}
