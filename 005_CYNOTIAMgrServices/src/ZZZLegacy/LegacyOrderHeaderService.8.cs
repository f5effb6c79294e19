using System.Linq.Expressions;
using CYNOTIA.Cmn.Dom.Entities.AppProps;
using CYNOTIA.Mgr.Dom.Entities;
using ErrorOr;
using CYNOTIA.Cmn.Dom.Extensions;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.ObjectCache;
using CYNOTIA.Mgr.Services.ZZZLegacy.Errors;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;

using CYNOTIA.Cmn.Dom.Models;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Mgr.Services.Abst.Ship;
using CYNOTIA.Mgr.Services.Abst.Schedule;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Cmn.Services.Abst;
using CYNOTIA.Cmn.Services.OData;
using CYNOTIA.Cmn.Services.QueryBuilder;
using CYNOTIA.Cmn.Dom.Exceptions;
using CYNOTIA.Mgr.Services.Abst.SystemTriggers.Legacy;
using CYNOTIA.Mgr.Services.Abst.Location;
using Microsoft.Extensions.Logging;
using CYNOTIA.Mgr.Services.Abst.Order;
using CYNOTIA.Mgr.Services.Abst.System;
using CYNOTIA.Mgr.Services.Settings.Batch;
using CYNOTIA.Cmn.Dom.Utility.Extensions;
using CYNOTIA.Cmn.Runtime;
using CYNOTIA.Mgr.Services.Abst.Extensions;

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
