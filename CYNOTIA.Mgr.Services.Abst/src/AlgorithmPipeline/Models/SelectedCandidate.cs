/*
 * A chosen candidate paired with a decimal assigned quantity.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public sealed record SelectedCandidate<TCandidate>(TCandidate Candidate, decimal AssignedQuantity);
