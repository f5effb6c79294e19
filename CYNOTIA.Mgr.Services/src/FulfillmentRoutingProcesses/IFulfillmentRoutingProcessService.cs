/*
 * Declares reading, creating, updating and deleting fulfillment routing processes by Guid, with
 * results returned through ErrorOr.
 */
using ErrorOr;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses.Models;

namespace CYNOTIA.Mgr.Services.FulfillmentRoutingProcesses;

public interface IFulfillmentRoutingProcessService
{
    /// <summary>
    /// GetAsync returns the FulfillmentRoutingProcess domain entity itself, not a service model.
    /// </summary>
    Task<ErrorOr<FulfillmentRoutingProcess>> GetAsync(Guid id, CancellationToken cancellationToken = default);

    Task<ErrorOr<Guid>> CreateAsync(AddOrUpdateFulfillmentRoutingProcess data, string updatedBy, CancellationToken cancellationToken = default);

    /// <summary>
    /// Create and update take the same AddOrUpdate payload; update receives no separate id, so the
    /// record to change has to be identified from data.
    /// </summary>
    Task<ErrorOr<Success>> UpdateAsync(AddOrUpdateFulfillmentRoutingProcess data, string updatedBy, CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
}
