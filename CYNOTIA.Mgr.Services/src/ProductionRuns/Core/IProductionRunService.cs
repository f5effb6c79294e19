/*
 * Production run operations: attaching cart supply from a pick ticket, recording consumption and
 * production, generating productions, deleting consumptions, runs or lines, and recalculating
 * status. Every member takes an optional CancellationToken and returns ErrorOr.
 */
using ErrorOr;
using CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

public interface IProductionRunService
{
    Task<ErrorOr<Guid>> AttachCartSupplyAsync(Guid pickTicketId, string createdBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Guid>> RecordConsumptionAsync(RecordConsumptionRequest request, CancellationToken cancellationToken = default);
    Task<ErrorOr<Guid>> RecordProductionAsync(RecordProductionRequest request, CancellationToken cancellationToken = default);
    Task<ErrorOr<GenerateProductionsResult>> GenerateProductionsAsync(GenerateProductionsRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Both quantity and userId are nullable, so callers may omit them.
    /// </summary>
    Task<ErrorOr<Success>> DeleteConsumptionAsync(Guid consumptionId, int? quantity, int? userId, string updatedBy, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> RecalculateStatusAsync(Guid runId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes many run ids, where RecalculateStatusAsync takes one.
    /// </summary>
    Task<ErrorOr<Success>> RecalculateStatusesAsync(IEnumerable<Guid> runIds, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> DeleteAsync(Guid id, CancellationToken cancellationToken = default);
    Task<ErrorOr<Success>> DeleteLineAsync(Guid lineId, CancellationToken cancellationToken = default);
}
