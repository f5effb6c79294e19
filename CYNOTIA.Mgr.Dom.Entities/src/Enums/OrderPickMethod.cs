/*
 * Obsolete pick methods; All is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Obsolete("This is used for WMS Fusion only and will be going away after the app transition.")]
public enum OrderPickMethod
{
    All,
    SinglePickOnly,
    BatchPickOnly,
    CellPick
}
