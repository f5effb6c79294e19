using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;

/// <summary>
/// Notification emitted when a new pick ticket batch has been created.
/// </summary>
public sealed record PickTicketBatchCreatedEvent(
    Guid BatchId) : INotification;
