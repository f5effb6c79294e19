using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Locations;

namespace CYNOTIA.Mgr.Services.Inventories.Core;

/// <summary>
/// Default implementation of IInventoryService; all of its work is in InventoryServiceBase.
/// </summary>
public class InventoryService : InventoryServiceBase
{
    public InventoryService(ManagerContext db, IAppSettingsService appSettingsService, ILocationService locationService)
        : base(db, appSettingsService, locationService)
    {
    }
}
