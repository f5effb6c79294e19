namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Core.Models;

/// <summary>
/// Fields of an assembly consolidation shared by create and update; the pick tickets and facility
/// are added by the id and name forms.
/// </summary>
public abstract class AddOrUpdateAssemblyConsolidationBase
{
    /// <summary>
    /// Ordering position of the consolidation among its order's groupings.
    /// </summary>
    public int Sequence { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// An update of a completed consolidation must say it is completed, or it is refused.
    /// </summary>
    public bool Completed { get; set; }

    public DateTime? CancelledDateTime { get; set; }
}
