namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// What LegacyOrderService.ValidateDataAsync found for a <see cref="LegacyAddOrUpdateOrder"/>: the ids
/// that were supplied and exist, their names, and the order number to store.
/// </summary>
public class ValidatedOrderData
{
    public int? AreaId { get; set; }
    public string? AreaName { get; set; }
    public int? ClientId { get; set; }
    public int? BatchId { get; set; }
    public string? BatchName { get; set; }
    public int? CartTypeId { get; set; }
    public int? CartCompartmentId { get; set; }
    public int? CellGroupId { get; set; }
    public string FinalizedOrderNumber { get; set; } = string.Empty;
}
