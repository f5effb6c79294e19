/*
 * Requests empty locations for a given inventory operation type and user id.
 */
using CYNOTIA.Mgr.Services.InventoryManagement.Models.Enums;

namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public class GetEmptyLocationsRequest
  {
    public InventoryOperationType Operation { get; set; }
    public int UserId { get; set; }
  }
}
