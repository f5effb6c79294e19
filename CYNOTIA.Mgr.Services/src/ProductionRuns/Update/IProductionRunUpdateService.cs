/*
 * Updates production runs and their lines, and holds or releases runs; each call records updatedBy
 * and accepts a cancellation token.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Update;

public interface IProductionRunUpdateService
{
    Task<ErrorOr<Success>> UpdateAsync(Guid id, AddOrUpdateProductionRun data, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> UpdateLineAsync(Guid lineId, UpdateProductionRunLine data, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> HoldAsync(Guid id, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> ReleaseAsync(Guid id, string updatedBy, CancellationToken cancellationToken = default);
}
