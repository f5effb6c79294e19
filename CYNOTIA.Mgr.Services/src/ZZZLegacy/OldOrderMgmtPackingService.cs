/*
 * Holds the injected dependencies for an obsolete partial implementation of
 * IOldOrderMgmtPackingService: an Entity Framework database context, settings, user, legacy
 * packing and printing services, and a logger, all set once by the constructor.
 */
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Services.AppSetting;
using CYNOTIA.Mgr.Services.Users;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Text.Json;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Dom.Models;
using CYNOTIA.Cmn.Services;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete("Use PackingService instead. This class will be removed after all clients are migrated to the new order management functionality.")]
public partial class OldOrderMgmtPackingService : IOldOrderMgmtPackingService
{
    /// <summary>
    /// These readonly fields are assigned only in the constructor, so each instance keeps the same
    /// dependencies for its whole lifetime.
    /// </summary>
    private readonly ManagerContext _db;
    private readonly IAppSettingsService _appSettingsService;
    private readonly ILogger<OldOrderMgmtPackingService> _logger;
    private readonly IUserService _userService;
    private readonly ILegacyPackingService _legacyPackingService;
    private readonly ILegacyPrintingService _printingService;

    /// <summary>
    /// Each parameter is copied to its matching field with no other work, so constructing the
    /// service runs no queries and has no side effects.
    /// </summary>
    public OldOrderMgmtPackingService(ManagerContext db, 
        IAppSettingsService appSettingsService, 
        IUserService userService,
        ILegacyPackingService legacyPackingService,
        ILegacyPrintingService printingService, 
        ILogger<OldOrderMgmtPackingService> logger)
    {
        _db = db;
        _appSettingsService = appSettingsService;
        _userService = userService;
        _printingService = printingService;
        _legacyPackingService = legacyPackingService;
        _logger = logger;
    }
}
