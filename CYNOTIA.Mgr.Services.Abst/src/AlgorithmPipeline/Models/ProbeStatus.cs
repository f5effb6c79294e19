/*
 * Outcome states a probe result can report.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public enum ProbeStatus
{
    Completed,
    AbortPipeline,
    Degraded
}
