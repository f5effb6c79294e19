/*
 * Location code layouts; the first, Row_Bay_Tier, is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LocationConfiguration
{
    Row_Bay_Tier,
    Row_Bay_Tier_Slot,
    Aisle_Row_Bay_Tier,
    Aisle_Row_Bay_Tier_Slot
}
