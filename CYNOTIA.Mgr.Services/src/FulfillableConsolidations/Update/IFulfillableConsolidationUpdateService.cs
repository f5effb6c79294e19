/*
 * Declares updating an existing fulfillable consolidation, keyed by its Guid, from an id-based or
 * a name-based payload. Both overloads share one config type, the updater's name and an optional
 * cancellation token.
 */
using ErrorOr;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Update.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Update;

public interface IFulfillableConsolidationUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(
        Guid consolidationId,
        UpdateFulfillableConsolidationWithIds data,
        UpdateFulfillableConsolidationConfig config,
        string updatedBy,
        CancellationToken cancellationToken = default);

    Task<ErrorOr<Success>> UpdateAsync(
        Guid consolidationId,
        UpdateFulfillableConsolidationWithNames data,
        UpdateFulfillableConsolidationConfig config,
        string updatedBy,
        CancellationToken cancellationToken = default);
}
