/*
 * Mediator notification record whose only payload is one consolidation Guid.
 */
using Mediator;

namespace CYNOTIA.Mgr.Services.Abst.Events.FulfillableConsolidations;

public sealed record FulfillableConsolidationCompleteEvent(
    Guid fulfillableConsolidationId)
        : INotification;
