/*
 * Pairs a location, which must be set at creation, with its inventory records, starting from an
 * empty collection.
 */
using CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models;

public class InventoryLocationResponse
{
  public InventoryLocationResponse()
  {
    Inventories = [];
  }

  public required LocationResponse Location { get; set; }

  public IEnumerable<InventoryResponse> Inventories { get; set; }
}
