using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

/// <summary>
/// A legacy order as the caller sends it to be added or updated: its links are given by id.
/// </summary>
[Obsolete]
public class LegacyAddOrUpdateOrder
{
    public string OrderNumber { get; set; } = string.Empty;
    public OrderPickMethod OrderPickMethod { get; set; }
    public int? AreaId { get; set; }
    public int? ClientId { get; set; }
    public int? BatchId { get; set; }
    public int? CartTypeId { get; set; }
    public int? CartCompartmentId { get; set; }
    public int? CellGroupId { get; set; }
    public DateTime? CreateDateTime { get; set; }
    public DateTime? ShipDateTime { get; set; }
    public List<LegacyAddOrUpdateOrderLine> OrderLines { get; set; } = new();
}

/// <summary>
/// One line of a <see cref="LegacyAddOrUpdateOrder"/>.
/// </summary>
[Obsolete]
public class LegacyAddOrUpdateOrderLine
{
    public int LineNumber { get; set; }
    public int ItemMasterId { get; set; }
    public int Quantity { get; set; }
    public int? DeviceId { get; set; }
    public int? PickLocationId { get; set; }
}
