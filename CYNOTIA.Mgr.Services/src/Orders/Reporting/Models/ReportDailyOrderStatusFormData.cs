using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Orders.Reporting.Models;

/// <summary>
/// The days the daily order status report covers, as tenant-local dates, both ends included.
/// </summary>
public class ReportDailyOrderStatusFormData
{
    /// <summary>
    /// Nullable so an omitted date is distinguishable from a supplied one.
    /// </summary>
    [JsonPropertyName("startDate")]
    public DateTime? StartDate { get; set; }

    [JsonPropertyName("endDate")]
    public DateTime? EndDate { get; set; }
}
