using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTickets;

/// <summary>
/// Notification emitted when a new pick ticket has been created.
/// </summary>
public sealed record PickTicketCreatedEvent(
    Guid PickTicketId) : INotification;
