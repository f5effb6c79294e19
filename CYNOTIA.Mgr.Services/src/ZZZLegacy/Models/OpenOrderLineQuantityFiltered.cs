namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// Open order line quantity of one item, for one area (AreaId null: orders without an area) or, with
/// no area breakdown, for all of them (AreaId and AreaName unset).
/// </summary>
public class OpenOrderLineQuantityFiltered
{
    public int? AreaId { get; set; }
    public string? AreaName { get; set; }
    public int Quantity { get; set; }
}
