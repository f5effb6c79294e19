// TEMP (items branch): placeholders for types the foundation helpers write; dropped when they land.
namespace CYNOTIA.Mgr.Services.Locations.Models
{
    public class CreateStubLocations { public IEnumerable<string> LocationNames { get; set; } = []; }
    public class ImportLocation { }
}
namespace CYNOTIA.Mgr.Services.Tags.Models
{
    public class AddOrUpdateTag { }
}
