/*
 * Pairs an entry's EntryId with an ErrorOr<int> that holds either an int value or errors.
 */
using ErrorOr;

namespace CYNOTIA.Mgr.Services.Replenishment.Models;

public class CommitReplenTaskResult
{
    public Guid EntryId { get; set; }

    public ErrorOr<int> Outcome { get; set; }
}
