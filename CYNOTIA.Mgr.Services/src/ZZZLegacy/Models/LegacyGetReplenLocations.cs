/*
 * Mutable struct wrapping a single user id.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public struct LegacyGetReplenLocations
{
    public int UserId { get; set; }
}
