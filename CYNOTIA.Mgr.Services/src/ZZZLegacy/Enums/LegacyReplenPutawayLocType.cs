/*
 * Internal enum of putaway location types, visible only inside this assembly and valued from zero.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Enums;

internal enum LegacyReplenPutawayLocType
{
    Home,
    Dedicated,
    Existing,
    Empty,
    PreferredPutaway
}
