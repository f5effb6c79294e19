namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// A new run in one facility from work order kit lines; the facility is required.
/// </summary>
public class CreateProductionRun : AddOrUpdateProductionRun
{
    public Guid? FacilityId { get; set; }
    public IReadOnlyList<CreateProductionRunLine> Lines { get; set; } = Array.Empty<CreateProductionRunLine>();
}

/// <summary>
/// How many kits of one work order line the run builds.
/// </summary>
public class CreateProductionRunLine
{
    public Guid OrderLineId { get; set; }
    public int Quantity { get; set; }
}
