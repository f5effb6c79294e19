using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Inventories.Reporting.Models;

/// <summary>
/// Window and filters of the movement report; the window is inclusive at both ends.
/// </summary>
public class ReportInventoryMovementFormData
{
    [JsonPropertyName("startDate")]
    public DateTime? StartDate { get; set; }

    [JsonPropertyName("endDate")]
    public DateTime? EndDate { get; set; }

    [JsonPropertyName("itemNumber")]
    public string? ItemNumber { get; set; }

    [JsonPropertyName("location")]
    public string? Location { get; set; }
}
