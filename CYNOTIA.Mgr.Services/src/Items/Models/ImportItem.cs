/*
 * Carries one item row for import. ItemNumber is the only non-nullable text field, and every other
 * scalar property is nullable, so a row can leave any of them without a value. Locations, zones
 * and the client are given by name as plain strings, and aliases travel in a dictionary together
 * with their own optional details.
 */
namespace CYNOTIA.Mgr.Services.Items.Models;

public class ImportItem
{
    public ImportItem()
    {
        // Starts ItemNumber as an empty string and ItemAliases as an empty dictionary, so neither
        // is null on a new instance.
        ItemNumber = string.Empty;
        ItemAliases = [];
    }

    public string ItemNumber { get; set; }
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public string? Subcategory { get; set; }
    public decimal? ItemWeight { get; set; }
    public decimal? ItemCube { get; set; }
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public string? ImageUrl { get; set; }
    public int? PickfaceMinQuantity { get; set; }
    public int? PickfaceMaxQuantity { get; set; }
    public int? ReorderPoint { get; set; }
    public int? AreaMinQuantity { get; set; }
    public int? AreaMaxQuantity { get; set; }
    public string? Department { get; set; }
    public string? MasterItem { get; set; }
    public bool? EnableReplenish { get; set; }
    public bool? RequireLotNumber { get; set; }
    public bool? RequireSerialNumber { get; set; }
    public decimal? ItemUnitCost { get; set; }
    public int? CaseQuantity { get; set; }
    public string? HTSCode { get; set; }
    public string? CountryOfOrigin { get; set; }
    public decimal? Value { get; set; }
    public bool? IsHazardous { get; set; }
    public string? ExternalId { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }

    /// <summary>
    /// These five fields name their targets as text rather than by numeric id.
    /// </summary>
    public string? HomeLocation { get; set; }
    public string? Zone { get; set; }
    public string? ReplenishmentZone { get; set; }
    public string? PutawayZone { get; set; }
    public string? Client { get; set; }

    /// <summary>
    /// Keyed by alias text, so each alias can appear only once. Each value holds that alias's
    /// optional description and quantity.
    /// </summary>
    public Dictionary<string, ImportItemAliasMetadata> ItemAliases { get; set; }
}

public class ImportItemAliasMetadata
{
    public string? Description { get; set; }

    public int? Quantity { get; set; }
}
