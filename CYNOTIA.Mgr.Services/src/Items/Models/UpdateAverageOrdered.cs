namespace CYNOTIA.Mgr.Services.Items.Models;

/// <summary>
/// Object used to update the item average ordered
/// </summary>
public struct UpdateAverageOrdered
{
    /// <summary>
    /// The item id
    /// </summary>
    public required int ItemId { get; init; }
    /// <summary>
    /// The ordered quantity
    /// </summary>
    public required int OrderedQty { get; init; }
}
