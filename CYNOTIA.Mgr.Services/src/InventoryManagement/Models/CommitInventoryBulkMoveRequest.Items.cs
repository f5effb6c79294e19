namespace CYNOTIA.Mgr.Services.InventoryManagement.Models
{
  /// <summary>
  /// What a bulk move takes from its sources: either LocationIds with QuantityPerLocation at the
  /// same index, or Items; a quantity of zero takes everything at that source.
  /// </summary>
  public partial class CommitInventoryBulkMoveRequest
  {
    public int ItemId { get; set; }
    public bool NewlyTrackedLot { get; set; }
    public string? LotNumber { get; set; }
    public string? LotExpirationDateTime { get; set; }
    public int[]? LocationIds { get; set; }
    public int[]? QuantityPerLocation { get; set; }
    public List<CommitInventoryBulkMoveItem>? Items { get; set; }
  }

  /// <summary>
  /// One source location of a bulk move and the quantity taken from it.
  /// </summary>
  public class CommitInventoryBulkMoveItem
  {
    public int SourceLocationId { get; set; }
    public int Quantity { get; set; }
  }
}
