/*
 * Holds the descriptive, size, cost, quantity, compliance and flag fields that an item create or
 * update request carries; it has no logic and, being abstract, is only used through derived
 * request types.
 */
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.Items.Core.Models;

/// <summary>
/// The item fields that create and update requests share.
/// </summary>
public abstract class AddOrUpdateItemBase
{
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
    public decimal ItemWeight { get; set; }
    public decimal ItemCube { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal UnitCost { get; set; }
    public string? ImageUrl { get; set; }
    public string? Department { get; set; }
    /// <summary>
    /// Nullable, unlike the pickface, cell and area quantities below, so a missing reorder point
    /// can be told apart from a reorder point of zero; CaseQuantity is nullable for the same
    /// reason.
    /// </summary>
    public int? ReorderPoint { get; set; }
    public int PickfaceMaxQuantity { get; set; }
    public int PickfaceMinQuantity { get; set; }
    public int CellMaxQuantity { get; set; }
    public int AreaMaxQuantity { get; set; }
    public int AreaMinQuantity { get; set; }
    public int? CaseQuantity { get; set; }
    public string? HTSCode { get; set; }
    public string? CountryOfOrigin { get; set; }
    public decimal Value { get; set; }
    public bool IsHazardous { get; set; }
    public bool IsActive { get; set; }
    public bool RequireLotNumber { get; set; }
    public bool RequireSerialNumber { get; set; }
    public bool EnableRestock { get; set; }
    public bool RequireProductionDate { get; set; }
    public bool NonInventoryItem { get; set; }
    public MakeBuyPolicy MakeBuyPolicy { get; set; }
    public decimal? ProductionLeadTimeDays { get; set; }
    public decimal? StandardYield { get; set; }
    public string? ExternalId { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    /// <summary>
    /// Starts as an empty list, so a request that never sets it carries no tags instead of a null
    /// collection.
    /// </summary>
    public List<string> Tags { get; set; } = [];
}
