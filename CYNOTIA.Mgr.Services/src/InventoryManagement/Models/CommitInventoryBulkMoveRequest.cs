/*
 * Holds the inputs for committing a bulk inventory move from one location to another, plus reason
 * code, optional user, notes, device, operator and host-trigger flag.
 */
namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  public partial class CommitInventoryBulkMoveRequest
  {
    public int SourceLocationId { get; set; }
    public int DestinationLocationId { get; set; }
    public string ReasonCode { get; set; }
    public int? UserId { get; set; }
    public string Notes { get; set; }

    public int DeviceId { get; set; }
    public string OperatorName { get; set; }
    public bool SuppressHostTriggers { get; set; }
  }
}
