namespace CYNOTIA.Mgr.Services.Replenishment.Models;

/// <summary>
/// One inventory row at a replenishment location.
/// </summary>
public class ReplenLocationItem
{
    public int Id { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public int Quantity { get; set; }
}
