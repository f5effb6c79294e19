using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

/// <summary>
/// One PO receipt sitting on a searched cart; Id is the receipt's id.
/// </summary>
public class HomeGeneralSearchPoDetail
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("poHeaderId")]
    public int PoHeaderId { get; set; }

    [JsonPropertyName("itemMasterId")]
    public int ItemMasterId { get; set; }
}
