/*
 * Mediator notification for a completed pick ticket, with an optional batch id.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

public sealed record PickTicketCompletedEvent(
    Guid PickTicketId,
    Guid? BatchId) : INotification;
