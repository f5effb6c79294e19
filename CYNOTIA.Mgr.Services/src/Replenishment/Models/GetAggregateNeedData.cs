namespace CYNOTIA.Mgr.Services.Replenishment.Models;

/// <summary>
/// Zone scope for the open order and stock sums behind a replenishment need.
/// </summary>
public class GetAggregateNeedData
{
    public bool RestrictByZone { get; set; }
    public IEnumerable<int> UserZoneIds { get; set; } = [];
}
