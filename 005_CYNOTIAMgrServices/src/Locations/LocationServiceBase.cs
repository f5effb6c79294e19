using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Services.Locations;

/// <summary>
/// Shared ManagerContext access for location services.
/// </summary>
public abstract class LocationServiceBase
{
    protected readonly ManagerContext _db;

    protected LocationServiceBase(ManagerContext db)
    {
        _db = db;
    }
}
