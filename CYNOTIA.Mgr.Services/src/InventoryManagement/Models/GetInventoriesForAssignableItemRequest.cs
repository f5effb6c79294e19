/*
 * Requests inventories for an assignable item by its number, optionally including empty inventory.
 */
namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

public class GetInventoriesForAssignableItemRequest
{
  public GetInventoriesForAssignableItemRequest()
  {
    ItemNumber = string.Empty;
  }

  public string ItemNumber { get; set; }
  public bool AllowEmptyInventory { get; set; }
}
