using System.Linq.Expressions;
using CYNOTIA.Mgr.Dom.Entities;
using ErrorOr;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using Microsoft.Extensions.Logging;

using CYNOTIA.Mgr.Dom.Models;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

/// <summary>
/// Do not use this service for new development. 
/// This is used for WMS Fusion, legacy web APIs, and some controller actions only.
/// </summary>
[Obsolete(
    "This is used for WMS Fusion, legacy web APIs, and some controller actions only.")]
public partial class LegacyOrderHeaderService : ILegacyOrderHeaderService
{
}
