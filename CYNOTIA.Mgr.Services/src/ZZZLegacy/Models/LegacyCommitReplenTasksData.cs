/*
 * Input for a commit: user, device and a destination location id, plus task entries that each
 * carry a location, item, lot details and a quantity.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyCommitReplenTasksData
{
    public int UserId { get; set; }
    public int DeviceId { get; set; }
    public int PickToLocationId { get; set; }
    /// <summary>
    /// Starts as an empty list, so callers can add tasks without a null check.
    /// </summary>
    public List<LegacyCommitReplenTaskEntity> Tasks { get; set; } = [];
}

public class LegacyCommitReplenTaskEntity
{
    public int Id { get; set; }
    public int LocationId { get; set; }
    public string LotNumber { get; set; } = string.Empty;
    /// <summary>
    /// Expiration is kept as text and is empty rather than null by default; nothing here parses it.
    /// </summary>
    public string LotExpirationDateTime { get; set; } = string.Empty;
    public int ItemId { get; set; }
    public bool NewlyTrackedLot { get; set; }
    public int CommitQty { get; set; }
}
