/*
 * Pairs a removed-facility count with a cascaded-zone count as one result.
 */
namespace CYNOTIA.Mgr.Services.Users.Models;

public class RemoveFacilitiesFromUserResult
{
    public int RemovedFacilityCount { get; set; }
    public int CascadedZoneCount { get; set; }
}
