namespace CYNOTIA.Mgr.Services.Replenishment.Models;

/// <summary>
/// One location offered for a replenishment putaway; Type is a ReplenPutawayLocationType value.
/// </summary>
public class ReplenPutawaySuggestedLocation
{
    public int Id { get; set; }
    public int Type { get; set; }
    public int LocationType { get; set; }
    public string Name { get; set; } = string.Empty;
    public int PickSeq { get; set; }
    public string Zone { get; set; } = string.Empty;
    public int Quantity { get; set; }
    public string CreatedDateTimeString { get; set; } = string.Empty;
    public IEnumerable<ReplenInventoryLot> Lots { get; set; } = [];
}
