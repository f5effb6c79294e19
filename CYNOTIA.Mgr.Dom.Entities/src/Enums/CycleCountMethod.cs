/*
 * Two cycle count methods; Standard, at 0, is the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum CycleCountMethod
{
    Standard,
    SpotCount
}
