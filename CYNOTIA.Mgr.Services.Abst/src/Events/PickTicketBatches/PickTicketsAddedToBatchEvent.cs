using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;

/// <summary>
/// Notification emitted when pick tickets are assigned to a batch.
/// </summary>
public sealed record PickTicketsAddedToBatchEvent(
    Guid BatchId,
    IReadOnlyCollection<Guid> PickTicketIds) : INotification;
