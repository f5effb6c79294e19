/*
 * Internal putaway location kinds, visible only inside this assembly.
 */
namespace CYNOTIA.Mgr.Services.Receiving.Enums;
internal enum PutawayLocType
{
    Home,
    Dedicated,
    Existing,
    Empty,
    PreferredPutaway
}
