/*
 * Declares the state shared by a partial order service: the database context plus settings,
 * location and user services, taken through the primary constructor and kept in private readonly
 * fields.
 */
using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Users;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Service for orders.
/// </summary>
[Obsolete("This is used for the old way of importing orders, and some PackOne code.")]
public partial class LegacyOrderService(ManagerContext db, IAppSettingsService appSettingsService, ILegacyLocationService locationService, IUserService userService) 
    : ILegacyOrderService
{
    /// <summary>
    /// Storing the constructor parameters in readonly fields stops them being reassigned, since
    /// primary-constructor parameters are themselves mutable.
    /// </summary>
    private readonly ManagerContext _db = db;
    private readonly IAppSettingsService _appSettingsService = appSettingsService;
    private readonly ILegacyLocationService _locationService = locationService;
    private readonly IUserService _userService = userService;
}
