/*
 * Pairs a removed-user count with a cascaded-zone count as one result.
 */
namespace CYNOTIA.Mgr.Services.Users.Models;

public class RemoveUsersFromFacilityResult
{
    public int RemovedUserCount { get; set; }
    public int CascadedZoneCount { get; set; }
}
