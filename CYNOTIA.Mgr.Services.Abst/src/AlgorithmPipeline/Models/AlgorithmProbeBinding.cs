/*
 * Probe binding with a Sequence, an optional timeout in milliseconds and an optional cache key
 * override.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public class AlgorithmProbeBinding : AlgorithmStageBinding
{
    public int Sequence { get; set; }

    public int? TimeoutOverrideMs { get; set; }

    public string? CacheKeyOverride { get; set; }
}
