/*
 * Reason code categories, numbered from Pull at 0 to Returns at 6.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ReasonCodeType
{
    Pull,
    Put,
    Move,
    Order,
    Packing,
    Putaway,
    Returns
}
