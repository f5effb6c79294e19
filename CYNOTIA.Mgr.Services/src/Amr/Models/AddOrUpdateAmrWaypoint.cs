/*
 * Holds a waypoint name and an optional anchor location id. Name starts empty rather than null.
 */
namespace CYNOTIA.Mgr.Services.Amr.Models;

public class AddOrUpdateAmrWaypoint
{
    public AddOrUpdateAmrWaypoint()
    {
        Name = string.Empty;
    }

    public int? Id { get; set; }
    public string Name { get; set; }
    public int? AnchorLocationId { get; set; }
}
