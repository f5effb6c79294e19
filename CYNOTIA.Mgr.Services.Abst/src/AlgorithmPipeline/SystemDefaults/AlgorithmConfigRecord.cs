/*
 * Holds one system-default algorithm definition as an immutable record of its pipeline stage
 * bindings, exposed through IAlgorithmConfig.
 */
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.SystemDefaults;

/// <summary>
/// Carrier for a system-default algorithm definition. Implements <see cref="IAlgorithmConfig"/>;
/// immutable.
/// </summary>
public sealed record AlgorithmConfigRecord(
	Guid AlgorithmId,
	string Domain,
	string Name,
	string Description,
	bool IsSystemDefault,
	AlgorithmStageBinding ?CandidateSource,
	IReadOnlyList<AlgorithmProbeBinding> Probes,
	IReadOnlyList<AlgorithmFilterBinding> Filters,
	IReadOnlyList<AlgorithmScorerBinding> Scorers,
	IReadOnlyList<AlgorithmTiebreakerBinding> Tiebreakers,
	AlgorithmStageBinding ?Selector,
	AlgorithmStageBinding ?Solver,
	IReadOnlyList<AlgorithmObjectiveBinding> Objectives) : IAlgorithmConfig
{
	/// <summary>
	/// The solver is the terminal stage only when its binding has a non-blank TypeKey; a null
	/// Solver, a null key or a whitespace-only key falls back to Selector, even if Selector is
	/// null.
	/// </summary>
	public TerminalKind Terminal =>
		string.IsNullOrWhiteSpace(Solver?.TypeKey)
			? TerminalKind.Selector
			: TerminalKind.Solver;
}
