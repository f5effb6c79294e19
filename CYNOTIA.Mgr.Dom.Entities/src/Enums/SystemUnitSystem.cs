/*
 * Unit systems; Imperial is 0, so it is the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum SystemUnitSystem
{
    Imperial,
    Metric
}
