namespace CYNOTIA.Mgr.Services.Inventories.Core.Models;

/// <summary>
/// Result of a finished move; both values must be set when it is built and cannot change after.
/// </summary>
public class InvMoveComplete
{
    /// <summary>
    /// Id of the Inventory record at the dest_location after the move completes.
    /// </summary>
    public required int DestInventoryId { get; init; }

    /// <summary>
    /// Actual quantity moved.
    /// </summary>
    public required int MovedQty { get; init; }
}
