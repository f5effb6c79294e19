namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking;

/// <summary>
/// Pure per-order clock math for the fact table.
/// No logging, no database access.
/// </summary>
internal static class TrackerRiskCalculator
{
    /// <summary>
    /// Derives the three per-order clock columns from an order's dates.
    ///
    /// An order is stale when it is past its ship-by date, or when it has a
    /// known start or activity date and has been idle for at least
    /// <paramref name="staleMinutes"/>.
    /// </summary>
    internal static (int StartedAge, int IdleAge, bool Stale) Evaluate(
        DateTime? startedUtc,
        DateTime? lastActivityUtc,
        DateTime? shipByUtc,
        int staleMinutes,
        DateTime nowUtc)
    {
        var startedAge = MinutesSince(startedUtc, nowUtc);
        // Idle age is measured from last activity, falling back to the start date when an order
        // has no recorded activity.
        var idleAge = MinutesSince(lastActivityUtc ?? startedUtc, nowUtc);

        // A ship-by equal to now is not yet past the deadline; only a strictly earlier time
        // counts.
        var pastDeadline = shipByUtc.HasValue && shipByUtc.Value < nowUtc;
        // Orders with neither date never go idle-stale, because their idle age is forced to 0 and
        // a stale threshold of 0 would otherwise flag them all.
        var idleStale = (startedUtc.HasValue || lastActivityUtc.HasValue) && idleAge >= staleMinutes;

        return (startedAge, idleAge, pastDeadline || idleStale);
    }

    private static int MinutesSince(DateTime? utc, DateTime nowUtc)
    {
        if (!utc.HasValue)
            return 0;

        var minutes = (nowUtc - utc.Value).TotalMinutes;
        // Future dates clamp to 0, and partial minutes are dropped: 2.9 minutes gives 2.
        return minutes <= 0 ? 0 : (int)Math.Floor(minutes);
    }
}
