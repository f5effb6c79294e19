/*
 * Pick is 0; Ship jumps to 2, so Receive is 3 and Replenish is 7.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LocationType
{
    Pick,
    Ship = 2,
    Receive,
    Reserve,
    Hold,
    BackStock,
    Replenish
}
