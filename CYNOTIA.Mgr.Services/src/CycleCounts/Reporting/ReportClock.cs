using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Services.Reporting;

/// <summary>
/// The time zone reports are shown in: the one named in the settings row, else UTC.
/// </summary>
internal static class ReportClock
{
    public static async Task<TimeZoneInfo> ResolveTenantZoneAsync(ManagerContext db)
    {
        var zoneId = await db.AppSettings.AsNoTracking()
            .OrderBy(s => s.Id)
            .Select(s => s.TimeZone)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);

        if (!string.IsNullOrWhiteSpace(zoneId) && TimeZoneInfo.TryFindSystemTimeZoneById(zoneId, out var zone))
            return zone;

        return TimeZoneInfo.Utc;
    }

    /// <summary>
    /// The UTC instant of a wall-clock time in the given zone.
    /// </summary>
    public static DateTime ToUtc(DateTime local, TimeZoneInfo zone) =>
        TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), zone);
}

/// <summary>
/// Shared rules of report filters.
/// </summary>
internal static class ReportDefaults
{
    /// <summary>
    /// A filter value as it is compared: trimmed, and empty when there is none.
    /// </summary>
    public static string NormaliseFilterValue(string? value) => value?.Trim() ?? string.Empty;
}
