/*
 * Describes a named default pipeline as bindings: one candidate source, lists of probes, filters,
 * scorers and tiebreakers, and a terminal that is either a selector or a solver with objectives.
 * The two factory methods check the reserved name prefix, replace null optional lists with empty
 * ones, and set the unused terminal to null. The public positional constructor performs no prefix
 * check.
 */
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.SystemDefaults;

public sealed record SystemDefaultDefinition(
    string Name,
    string Description,
    AlgorithmStageBinding CandidateSource,
    IReadOnlyList<AlgorithmProbeBinding> Probes,
    IReadOnlyList<AlgorithmFilterBinding> Filters,
    IReadOnlyList<AlgorithmScorerBinding> Scorers,
    IReadOnlyList<AlgorithmTiebreakerBinding> Tiebreakers,
    AlgorithmStageBinding? Selector,
    AlgorithmStageBinding? Solver,
    IReadOnlyList<AlgorithmObjectiveBinding> Objectives)
{
    /// <summary>
    /// Matched with ordinal, case-sensitive comparison: "SystemDefault.X" passes and
    /// "systemdefault.X" is rejected.
    /// </summary>
    public const string ReservedNamePrefix = "SystemDefault.";

    /// <summary>
    /// The result has no solver and no objectives. Filters, scorers, tiebreakers and probes are
    /// empty when omitted.
    /// </summary>
    public static SystemDefaultDefinition ForSelectorTerminal(
        string name,
        string description,
        AlgorithmStageBinding candidateSource,
        AlgorithmStageBinding selector,
        IReadOnlyList<AlgorithmFilterBinding>? filters = null,
        IReadOnlyList<AlgorithmScorerBinding>? scorers = null,
        IReadOnlyList<AlgorithmTiebreakerBinding>? tiebreakers = null,
        IReadOnlyList<AlgorithmProbeBinding>? probes = null)
    {
        if (!name.StartsWith(ReservedNamePrefix, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"System-default name '{name}' must start with '{ReservedNamePrefix}'.",
                nameof(name));
        }

        // Probes go first among the lists to match the record's positional order, even though they
        // come last among the factory parameters.
        return new SystemDefaultDefinition(
            name,
            description,
            candidateSource,
            probes ?? [],
            filters ?? [],
            scorers ?? [],
            tiebreakers ?? [],
            selector,
            Solver: null,
            Objectives: []);
    }

    /// <summary>
    /// Objectives must be supplied here, and tiebreakers are always empty because this factory
    /// takes none.
    /// </summary>
    public static SystemDefaultDefinition ForSolverTerminal(
        string name,
        string description,
        AlgorithmStageBinding candidateSource,
        AlgorithmStageBinding solver,
        IReadOnlyList<AlgorithmObjectiveBinding> objectives,
        IReadOnlyList<AlgorithmFilterBinding>? filters = null,
        IReadOnlyList<AlgorithmScorerBinding>? scorers = null,
        IReadOnlyList<AlgorithmProbeBinding>? probes = null)
    {
        if (!name.StartsWith(ReservedNamePrefix, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                $"System-default name '{name}' must start with '{ReservedNamePrefix}'.",
                nameof(name));
        }

        // The selector is set to null, so each factory fills exactly one terminal.
        return new SystemDefaultDefinition(
            name,
            description,
            candidateSource,
            probes ?? [],
            filters ?? [],
            scorers ?? [],
            [],
            Selector: null,
            solver,
            objectives);
    }
}
