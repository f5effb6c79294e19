/*
 * Holds the inputs for committing a put of an item's quantity into a location, with reason, lot
 * details, optional user, notes, device and operator.
 */
namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public class CommitInventoryPutRequest
  {
    public int ItemId { get; set; }
    public int LocationId { get; set; }
    public int Quantity { get; set; }
    public string ReasonCode { get; set; }
    public string LotNumber { get; set; }
    public string LotExpirationDateTime { get; set; }
    public int? UserId { get; set; }
    public string Notes { get; set; }

    public int DeviceId { get; set; }
    public string OperatorName { get; set; }
    public bool SuppressHostTriggers { get; set; }

    /// <summary>
    /// ReasonCode and Notes start empty, while the lot strings and OperatorName stay null until
    /// assigned.
    /// </summary>
    public CommitInventoryPutRequest()
    {
      ReasonCode = string.Empty;
      Notes = string.Empty;
    }
  }
}
