/*
 * Bit flags for allocation trigger events, e.g. PickTicketCreated | PickTicketStarted = 5.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Flags]
public enum AllocationTriggers
{
    None = 0,
    PickTicketCreated = 1,
    PickTicketBatched = 2,
    PickTicketStarted = 4
}
