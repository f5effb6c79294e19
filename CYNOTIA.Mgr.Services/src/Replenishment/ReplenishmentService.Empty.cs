using ErrorOr;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using CYNOTIA.Cmn.Dom.Entities;
using CYNOTIA.Mgr.Dom.Entities;
using CYNOTIA.Mgr.Services.Replenishment.Models;

namespace CYNOTIA.Mgr.Services.Replenishment
{
    public partial class ReplenishmentService : IReplenishmentService
    {
    }
}
