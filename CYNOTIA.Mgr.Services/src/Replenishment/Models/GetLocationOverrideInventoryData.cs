/*
 * Lookup by user id and item number string; the item number defaults to empty.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class GetLocationOverrideInventoryData
{
    public int UserId { get; set; }

    public string ItemNumber { get; set; } = string.Empty;
}
