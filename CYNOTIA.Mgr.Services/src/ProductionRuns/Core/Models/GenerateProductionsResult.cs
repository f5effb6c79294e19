namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// The kits built and the production records written for them (one per kit serial, or one for
/// the whole quantity).
/// </summary>
public class GenerateProductionsResult
{
    public int ProducedQuantity { get; set; }
    public IReadOnlyList<Guid> ProductionIds { get; set; } = Array.Empty<Guid>();
}
