/*
 * Obsolete classification of areas, such as Picking, Overflow or Store.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum AreaType
{
    Picking,
    Overflow,
    Store,
    Dedicated,
    Special
}
