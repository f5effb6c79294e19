/*
 * Contract for the other terminal stage, one that weighs several objectives at once. It declares
 * its multi-objective strategy and the objectives it expects, then gets the candidates with
 * per-candidate objective values and score hints.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface ISolver<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    static abstract MultiObjectiveStrategy Strategy { get; }

    /// <summary>
    /// Objectives this solver expects, each with name, weight, direction, consumed keys and
    /// optional epsilon bound.
    /// </summary>
    static abstract IReadOnlyList<ObjectiveDescriptor> DeclaredObjectives { get; }

    static abstract IReadOnlyList<string> ConsumesAnnotations { get; }

    /// <summary>
    /// objectiveValues maps each candidate to a dictionary from objective name to value, and
    /// scoreHints maps each candidate to one double. Both are keyed by candidate, so lookups rely
    /// on TCandidate's equality and hash code.
    /// </summary>
    ValueTask<SolverResult<TCandidate>> SolveAsync(
        TContext ctx,
        IReadOnlyList<TCandidate> candidates,
        IReadOnlyDictionary<TCandidate, IReadOnlyDictionary<string, double>> objectiveValues,
        IReadOnlyDictionary<TCandidate, double> scoreHints,
        object parameters,
        CancellationToken ct);
}
