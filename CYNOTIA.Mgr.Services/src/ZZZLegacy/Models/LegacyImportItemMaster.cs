/*
 * Import shape for one item master record: identity, classification, dimensions, weight and cost,
 * pickface and area quantity thresholds, replenishment and putaway settings, custom fields,
 * aliases and shipping attributes. Alias rows use ItemAliasImport, which is declared in the same
 * file.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

[Obsolete]
public class LegacyImportItemMaster
{
    /// <summary>
    /// Only the alias and dedicated-location lists get defaults, and every string property stays
    /// null until set.
    /// </summary>
    public LegacyImportItemMaster()
    {
        ItemAliasValues = new List<ItemAliasImport>();
        DedicatedLocations = new List<string>();
    }

    public int Id { get; set; }
    /// <summary>
    /// Required rejects a null, empty or whitespace item number, and no attribute here checks any
    /// min and max pair against each other.
    /// </summary>
    [Required]
    public string ItemNumber { get; set; }
    public string Category { get; set; }
    public string Subcategory { get; set; }
    public string ItemDescription { get; set; }
    public float ItemWeight { get; set; }
    public float ItemCube { get; set; }
    /// <summary>
    /// Dimensions and Value are nullable decimals, so an absent value stays distinct from zero,
    /// while weight, cube and unit cost are non-nullable floats that default to 0.
    /// </summary>
    public decimal? Length { get; set; }
    public decimal? Width { get; set; }
    public decimal? Height { get; set; }
    public string ImageUrl { get; set; }
    public int PickfaceMinQuantity { get; set; }
    public int PickfaceMaxQuantity { get; set; }
    public int AreaMinQuantity { get; set; }
    public int AreaMaxQuantity { get; set; }
    public int CellMaxQuantity { get; set; }
    /// <summary>
    /// Nullable, so an unset reorder point is kept apart from a reorder point of 0.
    /// </summary>
    public int? ReorderPoint { get; set; }
    public string ReplenishmentZone { get; set; }
    public string Department { get; set; }
    public string HomeLocation { get; set; }
    public string Zone { get; set; }
    public string MasterItem { get; set; }
    public bool EnableReplenish { get; set; }
    public bool RequireLotNumber { get; set; }
    public bool RequireSerialNumber { get; set; }
    public string CustomField1 { get; set; }
    public string CustomField2 { get; set; }
    public string CustomField3 { get; set; }
    public string CustomField4 { get; set; }
    public float ItemUnitCost { get; set; }
    public string PreferredPutawayLocation { get; set; }
    public List<string> DedicatedLocations { get; set; }
    public string PutawayZone { get; set; }
    public int CaseQuantity { get; set; }
    public List<ItemAliasImport> ItemAliasValues { get; set; }
    public string ExternalId { get; set; }
    public string Client { get; set; }
    public string HTSCode { get; set; }
    public string CountryOfOrigin { get; set; }
    public decimal? Value { get; set; }
    public LegacyWeightUOM WeightUOM { get; set; }
    public bool IsHazardous { get; set; }
    public bool IsActive { get; set; }
}

/// <summary>
/// Alias row holding a value, a description and a quantity, with no defaults set.
/// </summary>
[Obsolete]
public class ItemAliasImport
{
    public string Value { get; set; }
    public string Description { get; set; }
    public int Quantity { get; set; }
}
