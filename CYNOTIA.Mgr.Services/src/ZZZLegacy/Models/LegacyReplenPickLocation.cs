/*
 * Pairs a location id with its name, which defaults to empty.
 */
namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models;

public class LegacyReplenPickLocation
{
    public Int32 Id { get; set; }
    public String Name { get; set; } = String.Empty;
}
