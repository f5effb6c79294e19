/*
 * Tiebreaker binding with a Sequence and a Descending flag for its key.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public class AlgorithmTiebreakerBinding : AlgorithmStageBinding
{
    public int Sequence { get; set; }

    public bool Descending { get; set; }
}
