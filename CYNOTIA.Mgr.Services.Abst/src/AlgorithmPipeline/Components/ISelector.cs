/*
 * Contract for one of the two terminal stages. It takes candidates already wrapped as
 * RankedCandidate and returns a SelectionResult, which may select all, some or none of them.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface ISelector<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    static abstract IReadOnlyList<string> ConsumesAnnotations { get; }

    /// <summary>
    /// The ranked list comes in already ordered as RankedCandidate values; the result carries a
    /// SelectionStatus and, optionally, a reason and degradation details.
    /// </summary>
    ValueTask<SelectionResult<TCandidate>> SelectAsync(
        TContext ctx,
        IReadOnlyList<RankedCandidate<TCandidate>> ranked,
        object parameters,
        CancellationToken ct);
}
