/*
 * Scorer binding that pairs a Sequence with a ScoringFactor contribution.
 */
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public class AlgorithmScorerBinding : AlgorithmStageBinding
{
    public AlgorithmScorerBinding()
    {
        // Starts each binding with ScoringFactor(1, 1), so Contribution is never left null after
        // construction.
        Contribution = new ScoringFactor(1d, 1d);
    }

    public int Sequence { get; set; }

    public ScoringFactor Contribution { get; set; }
}
