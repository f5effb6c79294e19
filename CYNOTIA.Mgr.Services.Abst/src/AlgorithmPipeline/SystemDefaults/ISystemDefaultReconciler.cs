using System.Threading;
using System.Threading.Tasks;
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.SystemDefaults;

/// <summary>
/// Reconciles the canonical <see cref="SystemDefaultDefinition"/> entries of every registered
/// <see cref="ISystemDefaultProvider"/> with the corresponding algorithm store.
/// </summary>
public interface ISystemDefaultReconciler
{
    /// <summary>
    /// Runs reconciliation for every provider's domain; the single-definition call below reconciles
    /// one domain's definition on its own.
    /// </summary>
    Task<ErrorOr<ReconciliationReport>> ReconcileAllAsync(CancellationToken cancellationToken = default);

    Task<ErrorOr<DomainReconciliationOutcome>> ReconcileSingleAsync(
        string domain,
        SystemDefaultDefinition definition,
        CancellationToken cancellationToken = default);
}
