/*
 * Immutable record giving an objective's name, direction, optional unit and optional bounds.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public sealed record ObjectiveDescriptor(
    string Name,
    ObjectiveDirection Direction,
    string? Unit,
    double? LowerBound,
    double? UpperBound);
