/*
 * Obsolete enum of order pick methods, with explicit values zero through three.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Enums
{
    [Obsolete]
    public enum LegacyImportOrderPickMethod
    {
        Either = 0,
        SinglePickOnly = 1,
        BatchPickOnly = 2,
        SwiftPick = 3
    }
}
