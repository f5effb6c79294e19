using CYNOTIA.Mgr.Services.Abst.Replenishment;

namespace CYNOTIA.Mgr.Services.Replenishment;

public partial class ReplenishmentService : IReplenishmentService
{
}
