/*
 * Input carrying a user id and an item number that starts empty.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetLocOverrideInventoryData
{
    public int UserId { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
}
