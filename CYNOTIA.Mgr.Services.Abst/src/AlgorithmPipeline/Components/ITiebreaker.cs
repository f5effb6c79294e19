/*
 * Contract for a component that supplies one sort key per candidate. Unlike the other component
 * contracts, it works synchronously.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Components;

public interface ITiebreaker<TContext, TCandidate> : IAlgorithmComponent
    where TContext : IAlgorithmContext<TCandidate>
{
    static abstract IReadOnlyList<string> ConsumesAnnotations { get; }

    /// <summary>
    /// Returns an IComparable key. The matching AlgorithmTiebreakerBinding carries a Descending
    /// flag and a Sequence.
    /// </summary>
    IComparable GetKey(TContext ctx, TCandidate candidate, object parameters);
}
