/*
 * Two cart purposes; an unset field defaults to Picking, value 0.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum CartTypePurpose
{
    Picking,
    Receiving,
}
