/*
 * Solver output that adds a map of objective name to value on top of the fields a selection result
 * carries.
 */
using System.Collections.Generic;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public sealed record SolverResult<TCandidate>(
    IReadOnlyList<SelectedCandidate<TCandidate>> Selected,
    IReadOnlyDictionary<string, double> ObjectiveValues,
    SelectionStatus Status,
    string? UnsuccessfulReason)
{
    public bool Degraded { get; init; }

    public string? DegradationReason { get; init; }

    /// <summary>
    /// Converts to a SelectionResult, keeping the selection, status, reason and degradation
    /// details. ObjectiveValues is not carried over.
    /// </summary>
    public SelectionResult<TCandidate> ToSelectionResult() =>
        new(Selected, Status, UnsuccessfulReason)
        {
            Degraded = Degraded,
            DegradationReason = DegradationReason
        };
}
