using ErrorOr;
using Mediator;
using Microsoft.EntityFrameworkCore;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;
using CYNOTIA.Mgr.Services.FulfillableConsolidations.Core.Models;
using CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;

namespace CYNOTIA.Mgr.Services.FulfillableConsolidations.Core;

public partial class FulfillableConsolidationService : FulfillableConsolidationServiceBase, IFulfillableConsolidationService
{
}
