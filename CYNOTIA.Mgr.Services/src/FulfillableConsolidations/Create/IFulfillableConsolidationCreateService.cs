/*
 * Declares creating a fulfillable consolidation from either an id-based or a name-based payload.
 * Both overloads share one config type and the creator's name, and each returns the new
 * consolidation's Guid or errors.
 */
using ErrorOr;
using System;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Create.Models;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Create;

public interface IFulfillableConsolidationCreateService
{
    Task<ErrorOr<Guid>> CreateAsync(
        CreateFulfillableConsolidationWithIds data,
        CreateFulfillableConsolidationConfig config,
        string createdBy,
        CancellationToken cancellationToken = default);

    Task<ErrorOr<Guid>> CreateAsync(
        CreateFulfillableConsolidationWithNames data,
        CreateFulfillableConsolidationConfig config,
        string createdBy,
        CancellationToken cancellationToken = default);
}
