/*
 * Immutable registry entry for a pipeline component: its key, display name, parameter and
 * implementation types, slot, annotation names it produces and consumes, and an optional objective
 * name, solver strategy and declared objective list.
 */
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Registry;

public sealed record ComponentDescriptor(
    string TypeKey,
    string DisplayName,
    Type ParametersType,
    SlotKind Slot,
    Type ComponentType,
    IReadOnlyList<string> ProducesAnnotations,
    IReadOnlyList<string> ConsumesAnnotations,
    string? ObjectiveName,
    MultiObjectiveStrategy? SolverStrategy,
    IReadOnlyList<ObjectiveDescriptor>? DeclaredObjectives);
