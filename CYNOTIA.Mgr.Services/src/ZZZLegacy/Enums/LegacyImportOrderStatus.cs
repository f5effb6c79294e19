/*
 * Obsolete enum of import order states, with explicit values zero through three.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Enums
{
    [Obsolete]
    public enum LegacyImportOrderStatus
    {
        Available = 0,
        InProcess = 1,
        Complete = 2,
        Hold = 3
    }
}
