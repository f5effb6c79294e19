/*
 * Reason code modes; EachTransaction, at 0, is the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum ReasonCodeMode
{
    EachTransaction,
    PerSession
}
