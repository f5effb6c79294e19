/*
 * Contract for a per-candidate keep-or-drop test. It declares which annotation keys it reads, and
 * its ShouldKeepAsync is called with the shared context, one candidate and untyped parameters.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface IFilter<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    /// <summary>
    /// Annotation keys this filter reads from the context bags.
    /// </summary>
    static abstract IReadOnlyList<string> ConsumesAnnotations { get; }

    ValueTask<bool> ShouldKeepAsync(TContext ctx, TCandidate candidate, object parameters, CancellationToken ct);
}
