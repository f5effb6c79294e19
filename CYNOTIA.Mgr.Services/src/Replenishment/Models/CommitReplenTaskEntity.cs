/*
 * One entry of a batch commit. Its Guid EntryId matches the field of the same name on
 * CommitReplenTaskResult, and the lot strings default to empty.
 */
namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class CommitReplenTaskEntity
{
    public Guid EntryId { get; set; }

    public int Id { get; set; }

    public int LocationId { get; set; }

    public int ItemId { get; set; }

    public string LotNumber { get; set; } = string.Empty;

    public string LotExpirationDateTime { get; set; } = string.Empty;

    public bool NewlyTrackedLot { get; set; }

    public int CommitQuantity { get; set; }
}
