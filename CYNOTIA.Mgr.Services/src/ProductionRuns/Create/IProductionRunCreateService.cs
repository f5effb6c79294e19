/*
 * Creates production runs, either directly, for a work order, or by attaching work orders and
 * lines to an existing run.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Create;

public interface IProductionRunCreateService
{
    Task<ErrorOr<Guid>> CreateAsync(CreateProductionRun data, string createdBy, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns a nullable Guid, so a successful result may carry no run id.
    /// </summary>
    Task<ErrorOr<Guid?>> CreateForWorkOrderAsync(Guid workOrderId, string createdBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> AttachWorkOrderAsync(Guid workOrderId, Guid runId, string createdBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Guid>> AddLineAsync(Guid runId, Guid orderLineId, int quantity, string createdBy, CancellationToken cancellationToken = default);
}
