/*
 * Collects slot count bounds, a terminal setting, a candidate limit and a trace flag for one named
 * domain through a fluent builder, then freezes them into an immutable shape object. The static
 * ForDomain method starts a builder, each setter overwrites one pending value and returns the same
 * builder for chaining, and Build copies the current values into a new shape. Build throws unless
 * CandidateSource was called at some point. The shape's constructor is internal, so code outside
 * this assembly gets shapes only through the builder.
 */
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Shape;

public sealed class AlgorithmPipelineShape<TContext, TCandidate>
    where TContext : IAlgorithmContext<TCandidate>
{
    /// <summary>
    /// Stores the values as given, with no range or consistency checks, so any validation has to
    /// happen before this call.
    /// </summary>
    internal AlgorithmPipelineShape(
        string domain,
        SlotBounds probes,
        SlotBounds filters,
        SlotBounds scorers,
        SlotBounds tiebreakers,
        SlotBounds objectives,
        TerminalAllowed terminalAllowed,
        int maxCandidateCount,
        bool compactTraceRequired)
    {
        Domain = domain;
        Probes = probes;
        Filters = filters;
        Scorers = scorers;
        Tiebreakers = tiebreakers;
        Objectives = objectives;
        TerminalAllowed = terminalAllowed;
        MaxCandidateCount = maxCandidateCount;
        CompactTraceRequired = compactTraceRequired;
    }

    public string Domain { get; }

    public SlotBounds Probes { get; }

    public SlotBounds Filters { get; }

    public SlotBounds Scorers { get; }

    public SlotBounds Tiebreakers { get; }

    public SlotBounds Objectives { get; }

    public TerminalAllowed TerminalAllowed { get; }

    public int MaxCandidateCount { get; }

    public bool CompactTraceRequired { get; }
}

/// <summary>
/// Both ends are inclusive, so bounds (1, 3) allow 1, 2 and 3 and reject 0 and 4.
/// </summary>
public readonly record struct SlotBounds(int Minimum, int Maximum)
{
    public bool Allows(int count) => count >= Minimum && count <= Maximum;
}

public static class AlgorithmPipelineShape
{
    public static AlgorithmPipelineShapeBuilder<TContext, TCandidate> ForDomain<TContext, TCandidate>(string domain)
        where TContext : IAlgorithmContext<TCandidate>
    {
        return new AlgorithmPipelineShapeBuilder<TContext, TCandidate>(domain);
    }
}

public sealed class AlgorithmPipelineShapeBuilder<TContext, TCandidate>
    where TContext : IAlgorithmContext<TCandidate>
{
    private readonly string _domain;
    private bool _candidateSourceDeclared;
    /// <summary>
    /// Probe, filter, scorer and tiebreaker slots default to (0, 0), so a shape that never sets one
    /// of them allows exactly zero stages there.
    /// </summary>
    private SlotBounds _probes = new(0, 0);
    private SlotBounds _filters = new(0, 0);
    private SlotBounds _scorers = new(0, 0);
    private SlotBounds _tiebreakers = new(0, 0);
    /// <summary>
    /// Objectives default to 0 through 64 rather than (0, 0).
    /// </summary>
    private SlotBounds _objectives = new(0, 64);
    /// <summary>
    /// Holds the enum's default value until Terminal is called.
    /// </summary>
    private TerminalAllowed _terminalAllowed;
    /// <summary>
    /// Unless overridden, the candidate cap is 10000 and a compact trace is required.
    /// </summary>
    private int _maxCandidateCount = 10000;
    private bool _compactTraceRequired = true;

    internal AlgorithmPipelineShapeBuilder(string domain)
    {
        _domain = domain;
    }

    /// <summary>
    /// Only marks the slot as declared for Build's check. Repeated calls change nothing further.
    /// </summary>
    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> CandidateSource()
    {
        _candidateSourceDeclared = true;
        return this;
    }

    /// <summary>
    /// This and the other slot setters replace the whole bounds pair, so the last call wins.
    /// Minimum and maximum are stored unchecked.
    /// </summary>
    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> Probes(int minimum, int maximum)
    {
        _probes = new SlotBounds(minimum, maximum);
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> Filters(int minimum, int maximum)
    {
        _filters = new SlotBounds(minimum, maximum);
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> Scorers(int minimum, int maximum)
    {
        _scorers = new SlotBounds(minimum, maximum);
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> Tiebreakers(int minimum, int maximum)
    {
        _tiebreakers = new SlotBounds(minimum, maximum);
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> Objectives(int minimum, int maximum)
    {
        _objectives = new SlotBounds(minimum, maximum);
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> Terminal(TerminalAllowed allowed)
    {
        _terminalAllowed = allowed;
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> MaxCandidateCount(int max)
    {
        _maxCandidateCount = max;
        return this;
    }

    public AlgorithmPipelineShapeBuilder<TContext, TCandidate> CompactTraceRequired(bool required)
    {
        _compactTraceRequired = required;
        return this;
    }

    /// <summary>
    /// Only the CandidateSource declaration is enforced. Each call returns a new shape snapshot, so
    /// later setter calls on the same builder do not alter shapes already built.
    /// </summary>
    public AlgorithmPipelineShape<TContext, TCandidate> Build()
    {
        if (!_candidateSourceDeclared)
        {
            throw new InvalidOperationException(
                $"Pipeline shape '{_domain}' must declare a CandidateSource slot.");
        }

        return new AlgorithmPipelineShape<TContext, TCandidate>(
            _domain,
            _probes,
            _filters,
            _scorers,
            _tiebreakers,
            _objectives,
            _terminalAllowed,
            _maxCandidateCount,
            _compactTraceRequired);
    }
}
