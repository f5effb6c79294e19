/*
 * Depletion strategies; MinQuantity is 0 and therefore the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ReplenBackstockDepletionStrategy
{
    MinQuantity,
    AgeOfInventory,
    LotExpiration
}
