/*
 * Obsolete enum with None as zero, then Item, Alias and Bundle as one to three.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Enums
{
    [Obsolete]
    public enum LegacyItemCheckResult
    {
        None = 0,
        Item = 1,
        Alias = 2,
        Bundle = 3
    }
}
