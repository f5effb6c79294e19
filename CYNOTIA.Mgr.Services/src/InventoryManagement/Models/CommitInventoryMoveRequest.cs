/*
 * Holds the inputs for committing a move of one item's quantity between two locations, with reason
 * code, lot number, lot expiry, optional user, notes, device and operator details.
 */
namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public class CommitInventoryMoveRequest
  {
    public int ItemId { get; set; }
    public int SourceLocationId { get; set; }
    public int DestinationLocationId { get; set; }
    public int Quantity { get; set; }
    public string ReasonCode { get; set; }
    public string LotNumber { get; set; }
    /// <summary>
    /// Expiry is kept as text, so nothing here parses or checks it.
    /// </summary>
    public string LotExpirationDateTime { get; set; }
    public bool NewlyTrackedLot { get; set; } = false;
    public int? UserId { get; set; }
    public string Notes { get; set; }

    public int DeviceId { get; set; }
    public string OperatorName { get; set; }
    public bool SuppressHostTriggers { get; set; }
  }
}
