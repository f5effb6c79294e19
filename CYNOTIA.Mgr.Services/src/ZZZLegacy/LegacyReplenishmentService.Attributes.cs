#pragma warning disable CS0618

using Dapper;
using ErrorOr;
using LinqKit;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom;
using CYNOTIA.Cmn.Dom.Entities.CYNOTIA;
using CYNOTIA.Cmn.Services;
using CYNOTIA.Cmn.Services.Rounding;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Abst;
using CYNOTIA.Mgr.Services.Abst.UnitOfMeasure;
using CYNOTIA.Mgr.Services.Inventory.Strategies;
using CYNOTIA.Mgr.Services.Inventory.Strategies.Abst;
using CYNOTIA.Mgr.Services.Onsite;
using CYNOTIA.Mgr.Services.Replenish;
using CYNOTIA.Mgr.Services.Shared.Models;
using CYNOTIA.Mgr.Services.ZZZLegacy.Models;
using GetReplenPutawaySuggestionsRequest = CYNOTIA.Mgr.Dom.DTOs.GetReplenPutawaySuggestionsRequest;

namespace CYNOTIA.Mgr.Services.ZZZLegacy;

[Obsolete(
    "Use ReplenishmentService for the new (Facility-based, FulfillableConsolidationLine-driven) " +
    "replenishment flow.")]
public partial class LegacyReplenishmentService : ILegacyReplenishmentService
{
}
