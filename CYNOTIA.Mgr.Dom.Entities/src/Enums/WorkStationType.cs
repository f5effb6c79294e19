/*
 * Station kinds: Assembly 0, which is the default, and Packing 1.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum WorkStationType
{
    Assembly,
    Packing
}
