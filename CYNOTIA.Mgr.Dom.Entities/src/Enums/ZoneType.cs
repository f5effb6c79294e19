/*
 * Obsolete zone kinds, from Pick at 0 to Special at 4.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete]
public enum ZoneType
{
    Pick,
    Putaway,
    Backstock,
    Return,
    Special
}
