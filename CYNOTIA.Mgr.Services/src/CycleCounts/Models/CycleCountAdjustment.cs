/*
 * Pairs an id with the quantity for an adjustment.
 */
namespace CYNOTIA.Mgr.Services.CycleCounts.Models;

public class CycleCountAdjustment
{
    public int Id { get; set; }
    public int Quantity { get; set; }
}
