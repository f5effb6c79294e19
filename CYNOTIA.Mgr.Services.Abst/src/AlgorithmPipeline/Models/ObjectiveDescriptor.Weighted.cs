/*
 * Positional record for one objective a solver declares. EpsilonBound defaults to null when it is
 * not given.
 */
using System.Collections.Generic;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public sealed record ObjectiveDescriptor(
    string Name,
    double Weight,
    ObjectiveDirection Direction,
    IReadOnlyList<string> ConsumesAnnotations,
    double? EpsilonBound = null);
