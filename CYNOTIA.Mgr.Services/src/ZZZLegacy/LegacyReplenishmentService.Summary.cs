using ErrorOr;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// This is used for old order management only.
/// </summary>
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
	
}
