namespace CYNOTIA.Mgr.Services.Replenishment.Models;

/// <summary>
/// A replenishment location holding stock waiting to be put away.
/// </summary>
public class ReplenLocation
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Zone { get; set; } = string.Empty;
    public int ItemCount { get; set; }
    public int Quantity { get; set; }
    public int PriorityPuts { get; set; }
}
