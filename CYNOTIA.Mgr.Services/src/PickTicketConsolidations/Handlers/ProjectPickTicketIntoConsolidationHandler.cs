/*
 * Routes a completed pick ticket into the consolidation it belongs to. The handler reads only the
 * ticket's consolidation type, then calls the projection method of either the fulfillable or the
 * assembly consolidation service. A missing ticket or a ticket with no consolidation ends the
 * handler early with a log entry. Projection errors that come back as results are logged, not
 * rethrown.
 */
using Mediator;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.Abst.Events.PickTickets;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

namespace CYNOTIA.Mgr.Services.PickTicketConsolidations.Handlers;

public sealed class ProjectPickTicketIntoConsolidationHandler(
    ManagerContext db,
    IFulfillableConsolidationService fulfillableConsolidationService,
    IAssemblyConsolidationService assemblyConsolidationService,
    ILogger<ProjectPickTicketIntoConsolidationHandler> logger) :
    INotificationHandler<PickTicketCompletedEvent>
{
    public async ValueTask Handle(PickTicketCompletedEvent notification, CancellationToken cancellationToken)
    {
        // Reading through an anonymous projection keeps two cases apart: a null result means no
        // ticket has this id, while a null ConsolidationType means the ticket exists but has no
        // consolidation. AsNoTracking fits because nothing here is saved.
        var pickTicket = await db.PickTickets
            .AsNoTracking()
            .Where(pt => pt.Id == notification.PickTicketId)
            .Select(pt => new
            {
                ConsolidationType = pt.PickTicketConsolidation != null
                    ? (global::CYNOTIA.Mgr.Dom.Entities.Enums.PickTicketConsolidationType?)pt.PickTicketConsolidation.Type
                    : null
            })
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        if (pickTicket is null)
        {
            logger.LogWarning(
                "PickTicketCompletedEvent received for unknown pick ticket {PickTicketId}.",
                notification.PickTicketId);
            return;
        }

        var consolidationType = pickTicket.ConsolidationType;

        // Tickets without a consolidation are left alone here, and per the log text their
        // projection happens when pack or assembly starts.
        if (consolidationType is null)
        {
            logger.LogDebug(
                "Pick ticket {PickTicketId} is not attached to a consolidation; deferring projection to pack/assembly start.",
                notification.PickTicketId);
            return;
        }

        switch (consolidationType.Value)
        {
            case global::CYNOTIA.Mgr.Dom.Entities.Enums.PickTicketConsolidationType.Fulfillable:
                var fulfillable = await fulfillableConsolidationService
                    .ProjectFromPickTicketAsync(notification.PickTicketId, cancellationToken)
                    .ConfigureAwait(false);
                // Only the first error's code and description are logged, and the handler finishes
                // normally either way.
                if (fulfillable.IsError)
                {
                    logger.LogError(
                        "Failed to project pick ticket {PickTicketId} into fulfillable consolidation: {ErrorCode} {ErrorDescription}.",
                        notification.PickTicketId, fulfillable.FirstError.Code, fulfillable.FirstError.Description);
                }
                break;
            case global::CYNOTIA.Mgr.Dom.Entities.Enums.PickTicketConsolidationType.Assembly:
                var assembly = await assemblyConsolidationService
                    .ProjectFromPickTicketAsync(notification.PickTicketId, cancellationToken)
                    .ConfigureAwait(false);
                if (assembly.IsError)
                {
                    logger.LogError(
                        "Failed to project pick ticket {PickTicketId} into assembly consolidation: {ErrorCode} {ErrorDescription}.",
                        notification.PickTicketId, assembly.FirstError.Code, assembly.FirstError.Description);
                }
                break;
            // Any enum value other than Fulfillable or Assembly ends up here and is logged without
            // any projection.
            default:
                logger.LogError(
                    "Unsupported consolidation type {ConsolidationType} for pick ticket {PickTicketId}.",
                    consolidationType, notification.PickTicketId);
                break;
        }
    }
}
