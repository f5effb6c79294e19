/*
 * Zone modes; Required is 0, so unset values read as Required.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ZoneInclusionMode
{
    Required,
    Preferred,
    Excluded
}
