using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.PickTickets.Reporting.Models;

/// <summary>
/// Written for IPickTicketReportingService (not shipped): the window of the short pick summary, on
/// the time each short was performed; an omitted end leaves the window open.
/// </summary>
public class ReportShortPickSummaryFormData
{
    [JsonPropertyName("startDate")]
    public DateTime? StartDate { get; set; }

    [JsonPropertyName("endDate")]
    public DateTime? EndDate { get; set; }
}

/// <summary>
/// One row per item shorted in the window.
/// </summary>
public class ShortPickSummaryDisplay
{
    public string ItemNumber { get; set; } = string.Empty;
    public string? ItemDescription { get; set; }
    public int ShortedQuantity { get; set; }
    public int ShortCount { get; set; }
    public int PickTicketCount { get; set; }
    public DateTime LastShortedUtc { get; set; }
}
