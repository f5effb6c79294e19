namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking;

/// <summary>
/// Pure forecasting helpers for tracker consumers.
/// No logging, no database access.
/// </summary>
internal static class TrackerLaborCalculator
{
    /// <summary>
    /// Units per hour between the first and the last measurement,
    /// rounded to one decimal.
    ///
    /// Zero or negative elapsed hours yields the units themselves rather
    /// than a divide-by-zero.
    /// </summary>
    internal static double UnitsPerHour(int units, DateTime firstUtc, DateTime lastUtc)
    {
        // A span under an hour inflates the rate: 30 units over 0.5 hours gives 60.0.
        var hours = (lastUtc - firstUtc).TotalHours;
        // Covers equal timestamps and a last time earlier than the first, which would otherwise
        // give infinity or a negative rate.
        if (hours <= 0)
            return Math.Round((double)units, 1, MidpointRounding.AwayFromZero);

        return Math.Round(units / hours, 1, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Per-hour pace for a fixed presentation window.
    /// Unlike the observed-window rate above this divides by the window's
    /// own length.
    /// </summary>
    internal static int WindowUnitsPerHour(int units, int windowHours)
    {
        if (windowHours <= 0)
            return units;

        // Rounds half away from zero: 5 units over 2 hours gives 3, not the banker's 2.
        return (int)Math.Round(units / (double)windowHours, MidpointRounding.AwayFromZero);
    }
}
