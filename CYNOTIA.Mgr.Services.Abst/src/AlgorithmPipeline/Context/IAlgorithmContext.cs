/*
 * Shared state handed to every component call. It holds a clock value, a Random instance, a
 * whole-run annotation bag, a per-candidate annotation bag and a trace collector.
 */
using System;
using System.Collections.Generic;
using CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Trace;

namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Context;

public interface IAlgorithmContext<TCandidate>
{
    DateTimeOffset FrozenClockUtc { get; }

    Random SeededRandom { get; }

    IAnnotationBag Annotations { get; }

    IPerCandidateAnnotationBag<TCandidate> PerCandidateAnnotations { get; }

    IAlgorithmTraceCollector Trace { get; }
}

/// <summary>
/// Key-value store for annotations about the whole run. Merge is its only write operation; Get and
/// ContainsKey read from it.
/// </summary>
public interface IAnnotationBag
{
    /// <summary>
    /// Typed read of a single key; check ContainsKey first when the key may be absent.
    /// </summary>
    T Get<T>(string key);

    bool ContainsKey(string key);

    /// <summary>
    /// Adds a batch of string-keyed values in one call.
    /// </summary>
    void Merge(IReadOnlyDictionary<string, object> from);

    IReadOnlyCollection<string> Keys { get; }
}

/// <summary>
/// Per-candidate version of the annotation bag: every read and write is addressed by candidate and
/// key.
/// </summary>
public interface IPerCandidateAnnotationBag<TCandidate>
{
    T Get<T>(TCandidate candidate, string key);

    bool ContainsKey(TCandidate candidate, string key);

    /// <summary>
    /// Takes a candidate-keyed map of key-value maps, the same nested shape a probe would fill for
    /// many candidates at once.
    /// </summary>
    void Merge(IReadOnlyDictionary<TCandidate, IReadOnlyDictionary<string, object>> from);
}
