/*
 * Three box shapes; Carton is 0 and so the default value.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum BoxType
{
    Carton,
    Pouch,
    Envelope,
}
