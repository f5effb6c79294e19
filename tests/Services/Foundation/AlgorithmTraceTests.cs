/*
 * Records one event of each kind on InMemoryAlgorithmTraceCollector and checks that Events returns
 * them in recording order as TraceEvent records compared by value.
 */
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;
using CYNOTIA.Mgr.Services.AlgorithmPipeline.Trace;

namespace CYNOTIA.Tests.Services.Foundation;

// J8: a pipeline run reports to InMemoryAlgorithmTraceCollector through IAlgorithmTraceCollector.
public class AlgorithmTraceTests
{
    [Fact]
    public void Run_is_read_back_in_the_order_it_was_recorded()
    {
        var trace = new InMemoryAlgorithmTraceCollector();
        // The candidate list is kept only as its count, 3.
        trace.RecordCandidates(new[] { "L1", "L2", "L3" });
        trace.RecordFilterReject("zone-filter", 1, "L3", "outside zone");
        // The ScoreContribution's two values are flattened into the event's own fields.
        trace.RecordScorerContribution("distance", 2, "L1", new ScoreContribution(0.8, 0.5), 0.4, 1.5);
        // The result is reduced to its status, its count of 2 selections, the null third argument
        // and the degradation flag and reason.
        trace.RecordResult(new SelectionResult<string>([new("L1", 2m), new("L2", 1m)], SelectionStatus.FullySelected, null)
            { Degraded = true, DegradationReason = "probe timed out" });
        trace.RecordWarning("scorer weights do not sum to 1");

        Assert.True(trace.IsEnabled);
        Assert.Collection(trace.Events,
            e => Assert.Equal(new TraceEvent.Candidates(3), e),
            e => Assert.Equal(new TraceEvent.FilterReject("zone-filter", 1, "L3", "outside zone"), e),
            e => Assert.Equal(new TraceEvent.ScorerContribution("distance", 2, "L1", 0.8, 0.5, 0.4, 1.5), e),
            e => Assert.Equal(new TraceEvent.SelectorResult(SelectionStatus.FullySelected, 2, null, true, "probe timed out"), e),
            e => Assert.Equal(new TraceEvent.Warning("scorer weights do not sum to 1"), e));
    }
}
