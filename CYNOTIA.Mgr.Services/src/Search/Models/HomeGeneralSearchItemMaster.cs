/*
 * Gathers an item's details for JSON output, with its aliases, inventory, pick ticket lines and
 * in-process rows as child lists; the home search returns it when an item number matches exactly.
 */
using System.Text.Json.Serialization;

namespace CYNOTIA.Mgr.Services.Search.Models;

public class HomeGeneralSearchItemMaster
{
    [JsonPropertyName("id")]
    public int Id { get; set; }

    [JsonPropertyName("itemNumber")]
    public string ItemNumber { get; set; }

    [JsonPropertyName("itemDescription")]
    public string? ItemDescription { get; set; }

    [JsonPropertyName("category")]
    public string? Category { get; set; }

    [JsonPropertyName("homeLocation")]
    public string? HomeLocation { get; set; }

    [JsonPropertyName("imageUrl")]
    public string? ImageUrl { get; set; }

    [JsonPropertyName("itemAliases")]
    public List<HomeGeneralSearchItemAlias> ItemAliases { get; set; }

    [JsonPropertyName("inventories")]
    public List<HomeGeneralSearchInventory> Inventories { get; set; }

    [JsonPropertyName("pickTicketLines")]
    public List<HomeGeneralSearchPickTicketLine> PickTicketLines { get; set; }

    [JsonPropertyName("inProcessInventories")]
    public List<HomeGeneralSearchInProcessInventory> InProcessInventories { get; set; }

    /// <summary>
    /// Only ItemNumber and the lists get defaults, so description, category, home location and
    /// image URL may stay null.
    /// </summary>
    public HomeGeneralSearchItemMaster()
    {
        ItemNumber = string.Empty;
        ItemAliases = [];
        Inventories = [];
        PickTicketLines = [];
        InProcessInventories = [];
    }
}
