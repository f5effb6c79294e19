/*
 * Result types for the selector stage. The generic record holds the selected candidates, a status,
 * an optional reason and init-only degradation details, and the static class offers a factory for
 * an empty result.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public sealed record SelectionResult<TCandidate>(
    IReadOnlyList<SelectedCandidate<TCandidate>> Selected,
    SelectionStatus Status,
    string? UnsuccessfulReason)
{
    public bool Degraded { get; init; }

    public string? DegradationReason { get; init; }
}

public static class SelectionResult
{
    /// <summary>
    /// Builds an empty result with status NoneSelected and the given reason. Degraded stays false
    /// and DegradationReason stays null, because no init properties are set.
    /// </summary>
    public static SelectionResult<TCandidate> NoneSelected<TCandidate>(string reason) =>
        new(Array.Empty<SelectedCandidate<TCandidate>>(), SelectionStatus.NoneSelected, reason);
}
