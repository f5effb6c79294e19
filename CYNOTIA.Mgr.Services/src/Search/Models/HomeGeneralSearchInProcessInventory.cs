/*
 * Carries one in-process inventory row for JSON output: row id, location name, quantity, and an
 * in-process type that the search fills by casting an enum to int.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

public class HomeGeneralSearchInProcessInventory
{
    [JsonPropertyName("rowId")]
    public int RowId { get; set; }

    [JsonPropertyName("locationName")]
    public string LocationName { get; set; }

    [JsonPropertyName("inProcessType")]
    public int InProcessType { get; set; }

    [JsonPropertyName("quantity")]
    public int Quantity { get; set; }

    public HomeGeneralSearchInProcessInventory()
    {
        LocationName = string.Empty;
    }
}
