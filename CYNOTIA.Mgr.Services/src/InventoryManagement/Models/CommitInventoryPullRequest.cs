/*
 * Holds the inputs for committing a pull of an item's quantity from one location, carrying the
 * available quantity alongside the requested one, plus reason, lot, user, notes and device
 * details.
 */
namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public class CommitInventoryPullRequest
  {
    public int ItemId { get; set; }
    public int LocationId { get; set; }
    public int Quantity { get; set; }
    public int AvailableQuantity { get; set; }
    public string ReasonCode { get; set; }
    public string LotNumber { get; set; }
    public string LotExpirationDateTime { get; set; }
    public int? UserId { get; set; }
    public string Notes { get; set; }

    public int DeviceId { get; set; }
    public string OperatorName { get; set; }
    public bool SuppressHostTriggers { get; set; }
  }
}
