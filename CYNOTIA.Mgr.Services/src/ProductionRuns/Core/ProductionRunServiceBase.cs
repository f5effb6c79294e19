using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.ItemBoms;

namespace CYNOTIA.Mgr.Services.ProductionRuns.Core;

/// <summary>
/// What the production run services share: the context, and the whole number of a component that
/// a quantity of kits needs.
/// </summary>
public abstract class ProductionRunServiceBase
{
    protected readonly ManagerContext _db;

    protected ProductionRunServiceBase(ManagerContext db)
    {
        _db = db;
    }

    /// <summary>
    /// The BOM quantity per kit times the kits, rounded up, as order lines size their components:
    /// 2.5 per kit for 3 kits needs 8.
    /// </summary>
    protected static int RequiredQuantity(decimal effectiveQuantity, int kitQuantity) =>
        BomComponentQuantity.ForLineQuantity(effectiveQuantity, kitQuantity);
}
