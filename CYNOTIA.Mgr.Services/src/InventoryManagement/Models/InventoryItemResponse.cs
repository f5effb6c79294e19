/*
 * Pairs an optional item and an optional MultAliasItems list with inventory records; Inventories
 * starts as an empty collection rather than null.
 */
using CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

public class InventoryItemResponse
{
  public InventoryItemResponse()
  {
    Inventories = [];
  }

  public ItemResponse? Item { get; set; }
  public List<ItemResponse>? MultAliasItems { get; set; }
  public IEnumerable<InventoryResponse> Inventories { get; set; }
}
