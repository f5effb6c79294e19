namespace CYNOTIA.Mgr.Services.Locations.Models;

/// <summary>
/// Names of locations to create with default settings, e.g. when an item import names a home or
/// dedicated location that does not exist yet.
/// </summary>
public class CreateStubLocations
{
    public IReadOnlyCollection<string> LocationNames { get; set; } = [];
}
