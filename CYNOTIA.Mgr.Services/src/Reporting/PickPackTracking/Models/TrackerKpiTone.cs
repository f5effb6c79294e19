/*
 * Three tones a tracker KPI can take: neutral, up or down.
 */
namespace CYNOTIA.Mgr.Services.Reporting.PickPackTracking.Models;

public enum TrackerKpiTone
{
    Neutral,
    Up,
    Down,
}
