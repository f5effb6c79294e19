namespace CYNOTIA.Cmn.Dom.Entities.ValueObjects;

/// <summary>
/// How much one scoring criterion counts: its weight among the criteria and the multiplier applied
/// to its raw score.
/// </summary>
public class ScoringFactor(double weight, double multiplier)
{
    public double Weight { get; set; } = weight;
    public double Multiplier { get; set; } = multiplier;
}
