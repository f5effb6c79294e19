/*
 * Obsolete enum of order split methods, with explicit values zero through two.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Enums
{
    [Obsolete]
    public enum LegacySplitOrderMethod
    {
        UnknownLines = 0,
        ShortPickedLines = 1,
        Zones = 2,
    }
}
