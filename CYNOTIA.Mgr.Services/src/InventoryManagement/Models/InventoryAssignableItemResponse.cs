/*
 * Pairs one assignable item with its inventory records, which start as an empty collection.
 */
using CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

public class InventoryAssignableItemResponse
{
  public InventoryAssignableItemResponse()
  {
    Inventories = [];
  }

  /// <summary>
  /// Because it is required, every object initializer must set Item.
  /// </summary>
  public required AssignableItemResponse Item { get; set; }

  public IEnumerable<AssignableItemInventoryResponse> Inventories { get; set; }
}
