/*
 * Obsolete unit of measure: Each 0, which is the default, and Case 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("Separation of eaches and cases will be going away.")]
public enum UOM
{
    Each,
    Case
}
