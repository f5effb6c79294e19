/*
 * Names the eight component slots a configuration can bind; IComponentRegistry uses it to look up
 * components.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum SlotKind
{
    CandidateSource,
    Probe,
    Filter,
    Scorer,
    Tiebreaker,
    Selector,
    Solver,
    Objective
}
