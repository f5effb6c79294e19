/*
 * Mediator notification for a completed batch, with an optional device name.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.PickTicketBatches;

public sealed record PickTicketBatchCompletedEvent(
    Guid BatchId,
    string? DeviceName) : INotification;
