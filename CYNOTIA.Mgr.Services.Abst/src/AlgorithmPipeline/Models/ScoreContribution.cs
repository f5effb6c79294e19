/*
 * Score value paired with an applicability weight that is 1.0 unless set otherwise.
 */
namespace CYNOTIA.Mgr.Services.Abst.AlgorithmPipeline.Models;

public readonly record struct ScoreContribution
{
    public ScoreContribution(double rawScore, double applicability = 1.0)
    {
        RawScore = rawScore;
        Applicability = applicability;
    }

    public double RawScore { get; init; }

    /// <summary>
    /// The initializer does not run for default(ScoreContribution), so a default value has
    /// Applicability 0, not 1.0.
    /// </summary>
    public double Applicability { get; init; } = 1.0;

    /// <summary>
    /// Converts a bare double at full applicability, so assigning 0.7 gives RawScore 0.7 and
    /// Applicability 1.0.
    /// </summary>
    public static implicit operator ScoreContribution(double rawScore)
        => new(rawScore, 1.0);
}
