/*
 * Enums naming putaway location kinds and the ways to select an empty putaway location.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Enums;

public enum ReplenPutawayLocationType
{
    Home,
    Dedicated,
    Existing,
    Empty,
    PreferredPutaway
}

public enum ReplenPutawayEmptyLocationSelectionType
{
    Home,
    Zone,
    Proximity
}
