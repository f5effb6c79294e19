namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

/// <summary>
/// How complete a request is: units, lines, and orders, each as required/done/total so the UI
/// can draw a width-based progress bar without recomputing anything.
/// </summary>
public class TrackerProgress
{
    public int OrdersTotal { get; set; }
    public int OrdersDone { get; set; }
    public int LinesTotal { get; set; }
    public int LinesDone { get; set; }
    public int UnitsRequired { get; set; }
    public int UnitsDone { get; set; }
    public int UnitsShorted { get; set; }

    /// <summary>
    /// Derived on every read rather than stored, so it always agrees with the three fields above;
    /// never negative, even when done plus shorted exceeds required.
    /// </summary>
    public int UnitsRemaining => Remaining(UnitsRequired, UnitsDone, UnitsShorted);

    /// <summary>What is still to pick or stamp: required less done less shorted, floored at zero.</summary>
    public static int Remaining(int unitsRequired, int unitsDone, int unitsShorted)
        => Math.Max(0, unitsRequired - unitsDone - unitsShorted);

    /// <summary>Percent of required units done or shorted, capped at 100; 0 when nothing is required yet.</summary>
    public double PercentComplete => UnitsRequired > 0
        ? Math.Round(Math.Min(100, (UnitsDone + UnitsShorted) * 100.0 / UnitsRequired), 1)
        : 0;
}
