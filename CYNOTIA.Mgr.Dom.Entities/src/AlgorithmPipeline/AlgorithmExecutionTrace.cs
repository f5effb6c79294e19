using CYNOTIA.Cmn.Dom.Entities;

namespace CYNOTIA.Mgr.Dom.Entities.AlgorithmPipeline;

/// <summary>
/// EF entity persisted only on the configured per-execution trace
/// cadence.
/// </summary>
public class AlgorithmExecutionTrace : UniqueKeyedBaseEntity
{
    /// <summary>
    /// Domain and EventsJson start empty; the trace row links to its config version by Id alone.
    /// </summary>
    public AlgorithmExecutionTrace()
    {
        Domain = string.Empty;
        EventsJson = string.Empty;
    }

    /// <summary>
    /// The algorithm whose trace was captured.
    /// </summary>
    public Guid AlgorithmId { get; set; }

    /// <summary>
    /// The config version active at run time; bound thread-locally
    /// for the duration of the execution.
    /// </summary>
    public Guid AlgorithmConfigVersionId { get; set; }

    /// <summary>
    /// Domain scope under which the run executed.
    /// </summary>
    public string Domain { get; set; }

    /// <summary>
    /// When the traced run started, in UTC.
    /// </summary>
    public DateTimeOffset CapturedAtUtc { get; set; }

    /// <summary>
    /// JSON-serialized sequence of per-component events - one
    /// entry per Proposer, Scorer, Filter, Computer, or Selector
    /// invocation with inputs, outputs, and wall-clock duration.
    /// </summary>
    public string EventsJson { get; set; }
}
