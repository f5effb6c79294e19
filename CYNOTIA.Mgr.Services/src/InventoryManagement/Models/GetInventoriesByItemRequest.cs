/*
 * Carries the item number to look up inventories for, with flags for home or dedicated locations,
 * empty inventory and area restriction, plus operation type and an optional user.
 */
using CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public class GetInventoriesByItemRequest
  {
    public GetInventoriesByItemRequest()
    {
      ItemNumber = string.Empty;
    }

    public string ItemNumber { get; set; }
    public bool IncludeHomeOrDedicatedLocations { get; set; }
    public bool AllowEmptyInventory { get; set; }
    public bool RestrictByArea { get; set; }
    public InventoryOperationType Operation { get; set; }
    public int? UserId { get; set; }
  }
}
