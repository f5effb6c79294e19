/*
 * BOM version states, from Draft at 0, the default, to Retired at 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ItemBomVersionStatus
{
    Draft,
    Active,
    Superseded,
    Retired
}
