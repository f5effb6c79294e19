/*
 * Adds nothing of its own; every member comes from LocationServiceBase, which receives the
 * ManagerContext.
 */
using CYNOTIA.Mgr.Dom;

namespace CYNOTIA.Mgr.Services.Locations;

public class LocationService(ManagerContext db) : LocationServiceBase(db)
{
}
