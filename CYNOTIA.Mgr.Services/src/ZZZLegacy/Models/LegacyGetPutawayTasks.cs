/*
 * Mutable struct holding a user id and an optional location name.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public struct LegacyGetPutawayTasks
{
    public int UserId { get; set; }
    public string? LocationName { get; set; }
}
