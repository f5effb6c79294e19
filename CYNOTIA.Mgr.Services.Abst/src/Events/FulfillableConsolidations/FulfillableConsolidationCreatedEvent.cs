/*
 * Mediator notification record carrying one Guid; record equality compares that id.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.FulfillableConsolidations;

public sealed record FulfillableConsolidationCreatedEvent(
    Guid fulfillableConsolidationId)
        : INotification;
