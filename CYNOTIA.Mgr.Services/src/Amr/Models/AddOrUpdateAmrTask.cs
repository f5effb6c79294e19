/*
 * Carries the data to add or update an AMR task together with its list of blocks, each of which
 * points to a waypoint by id.
 */
namespace CYNOTIA.Mgr.Services.Amr.Models;

public class AddOrUpdateAmrTask
{
    public AddOrUpdateAmrTask()
    {
        ExternalId = string.Empty;
        // Blocks starts as an empty list rather than null, so callers can add to it or loop over
        // it without a null check.
        Blocks = new();
    }

    public int? Id { get; set; }
    public Dom.Entities.Enums.AmrTaskStatus Status { get; set; }
    public string ExternalId { get; set; }
    public int? CurrentAmrId { get; set; }
    public List<AddOrUpdateAmrTaskBlock> Blocks { get; set; }
}

public class AddOrUpdateAmrTaskBlock
{
    public int? Id { get; set; }
    public int TaskId { get; set; }
    public int? Sequence { get; set; }
    public int WaypointId { get; set; }
}
