/*
 * Collects the per-domain results of one reconciliation pass and derives report-wide totals from
 * them.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.SystemDefaults;

/// <summary>
/// Aggregated summary of a single reconciliation pass.
/// </summary>
public sealed class ReconciliationReport
{
	public List<DomainReconciliationOutcome> DomainOutcomes { get; } = [];

	/// <summary>
	/// The totals are recomputed on every read, so they include outcomes added later; an empty
	/// report yields zero for each.
	/// </summary>
	public int CreatedCount => DomainOutcomes.Sum(d => d.Created.Count);
	public int UpdatedCount => DomainOutcomes.Sum(d => d.Updated.Count);
	public int UnchangedCount => DomainOutcomes.Sum(d => d.Unchanged.Count);
	public int FailedCount => DomainOutcomes.Sum(d => d.Failures.Count);
}

public sealed class DomainReconciliationOutcome
{
	public DomainReconciliationOutcome(string domain)
	{
		Domain = domain;
	}

	public string Domain { get; }
	public List<string> Created { get; } = [];
	public List<string> Updated { get; } = [];
	public List<string> Unchanged { get; } = [];
	/// <summary>
	/// Failed definitions are kept apart from the name lists, each with its errors.
	/// </summary>
	public List<ReconciliationFailure> Failures { get; } = [];
}

public sealed record ReconciliationFailure(
	string DefinitionName,
	IReadOnlyList<ErrorOr.Error> Errors);
