/*
 * Holds the fields a patch request can set on an existing item. Text fields, ReorderPoint,
 * ProductionLeadTimeDays, StandardYield and Tags are nullable. The other numeric, boolean and enum
 * fields have no null state, so one left unset holds 0, false or the enum's zero value.
 */
namespace CYNOTIA.Mgr.Services.Items.Update.Models;

public class PatchItem
{
    public string? ItemDescription { get; set; }
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
    /// <summary>
    /// For example, a patch that sets only ItemDescription still carries ItemWeight 0 and IsActive
    /// false.
    /// </summary>
    public decimal ItemWeight { get; set; }
    public decimal ItemCube { get; set; }
    public decimal Length { get; set; }
    public decimal Width { get; set; }
    public decimal Height { get; set; }
    public decimal UnitCost { get; set; }
    public string? ImageUrl { get; set; }
    public string? Department { get; set; }
    public int? ReorderPoint { get; set; }
    public int PickfaceMaxQuantity { get; set; }
    public int PickfaceMinQuantity { get; set; }
    public int CellMaxQuantity { get; set; }
    public int AreaMaxQuantity { get; set; }
    public int AreaMinQuantity { get; set; }
    public string? CustomField1 { get; set; }
    public string? CustomField2 { get; set; }
    public string? CustomField3 { get; set; }
    public string? CustomField4 { get; set; }
    public bool IsActive { get; set; }
    public string? HTSCode { get; set; }
    public string? CountryOfOrigin { get; set; }
    public decimal Value { get; set; }
    public bool IsHazardous { get; set; }
    public string? ExternalId { get; set; }
    public Dom.Entities.Enums.MakeBuyPolicy MakeBuyPolicy { get; set; }
    public decimal? ProductionLeadTimeDays { get; set; }
    public decimal? StandardYield { get; set; }
    /// <summary>
    /// Left null unless set, since there is no constructor that fills it.
    /// </summary>
    public List<string>? Tags { get; set; }
}
