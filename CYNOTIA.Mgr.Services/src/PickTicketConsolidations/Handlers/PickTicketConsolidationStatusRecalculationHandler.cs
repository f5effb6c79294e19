/*
 * Hands the consolidation ids from a state-change notification to one of two recalculation
 * services, chosen by the notification's type. An empty id list ends handling before any service
 * is called. Fulfillable ids go to the fulfillable service and assembly ids to the assembly
 * service. Any other type is only logged. A failure from either service is logged with its first
 * error and not thrown, so the handler still returns normally.
 */
using System.Threading;
using System.Threading.Tasks;
using ErrorOr;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.Events.PickTicketConsolidations;
using CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;
using Mediator;
using Microsoft.Extensions.Logging;

namespace CYNOTIA.Mgr.Services.PickTicketConsolidations.Handlers;

/// <summary>
/// Handles generic consolidation state-change events by recalculating the status of only the
/// consolidations touched by the originating transaction, dispatching light (fulfillable) and
/// advanced (assembly) consolidations to their respective services.
/// </summary>
public sealed class PickTicketConsolidationStatusRecalculationHandler : INotificationHandler<PickTicketConsolidationStateChangedEvent>
{
    private readonly IFulfillableConsolidationService _fulfillableConsolidationService;
    private readonly IAssemblyConsolidationService _assemblyConsolidationService;
    private readonly ILogger<PickTicketConsolidationStatusRecalculationHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="PickTicketConsolidationStatusRecalculationHandler"/> class.
    /// </summary>
    public PickTicketConsolidationStatusRecalculationHandler(
        IFulfillableConsolidationService fulfillableConsolidationService,
        IAssemblyConsolidationService assemblyConsolidationService,
        ILogger<PickTicketConsolidationStatusRecalculationHandler> logger)
    {
        _fulfillableConsolidationService = fulfillableConsolidationService;
        _assemblyConsolidationService = assemblyConsolidationService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async ValueTask Handle(PickTicketConsolidationStateChangedEvent notification, CancellationToken cancellationToken)
    {
        // With no ids there is nothing to recalculate, so neither service is called and nothing is
        // logged.
        if (notification.ConsolidationIds.Count == 0)
        {
            return;
        }

        switch (notification.Type)
        {
            case PickTicketConsolidationType.Fulfillable:
                // The whole id set goes to the service in one call, so a single error result
                // covers the batch and the log entry names every id in it.
                ErrorOr<Success> lightResult = await _fulfillableConsolidationService
                    .RecalculateStatusesAsync(notification.ConsolidationIds, cancellationToken)
                    .ConfigureAwait(false);

                // Only the first error of the result is logged, and the method returns normally
                // whether or not the recalculation succeeded.
                if (lightResult.IsError)
                {
                    _logger.LogError(
                        "Failed to recalculate fulfillable consolidations {ConsolidationIds}: {ErrorCode} {ErrorDescription}.",
                        string.Join(", ", notification.ConsolidationIds),
                        lightResult.FirstError.Code,
                        lightResult.FirstError.Description);
                }
                return;
            case PickTicketConsolidationType.Assembly:
                ErrorOr<Success> advancedResult = await _assemblyConsolidationService
                    .RecalculateStatusesAsync(notification.ConsolidationIds, cancellationToken)
                    .ConfigureAwait(false);

                if (advancedResult.IsError)
                {
                    _logger.LogError(
                        "Failed to recalculate assembly consolidations {ConsolidationIds}: {ErrorCode} {ErrorDescription}.",
                        string.Join(", ", notification.ConsolidationIds),
                        advancedResult.FirstError.Code,
                        advancedResult.FirstError.Description);
                }
                return;
            // Any type value other than the two handled ones lands here: it is logged with the ids
            // and no consolidation is recalculated.
            default:
                _logger.LogError(
                    "Unsupported consolidation type {ConsolidationType} on state change for {ConsolidationIds}.",
                    notification.Type,
                    string.Join(", ", notification.ConsolidationIds));
                return;
        }
    }
}
