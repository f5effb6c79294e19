/*
 * Two location sizes; S1 is 0 and S2 is 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LocationSize
{
    S1,
    S2
}
