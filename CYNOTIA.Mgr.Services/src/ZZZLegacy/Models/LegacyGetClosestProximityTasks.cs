/*
 * Holds the row number and pick sequence of an origin location.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyGetClosestProximityTasks
{
    public int OriginLocRow { get; set; }
    public int OriginLocPickSequence { get; set; }
}
