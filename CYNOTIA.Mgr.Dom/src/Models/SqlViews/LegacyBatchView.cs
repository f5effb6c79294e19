namespace CYNOTIA.Mgr.Dom.Models.SqlViews;

/// <summary>
/// Read model for the legacy batch list view. Marked obsolete.
/// </summary>
[Obsolete]
public class LegacyBatchView
{
    public int Id { get; set; }

    public string? Name { get; set; }

    public string? Status { get; set; }

    public DateTime? CreateDateTime { get; set; }

    public bool Active { get; set; }

    public string? Device { get; set; }

    /// <summary>
    /// Non-nullable, so the view must supply a value for every batch.
    /// </summary>
    public int Sequence { get; set; }
    /// <summary>
    /// Order and line totals are nullable, so a batch with no orders may come through as null
    /// rather than zero.
    /// </summary>
    public int? TotalOrders { get; set; }
    public int? TotalLines { get; set; }

    public bool PackedVerified { get; set; }
    public string? Cart { get; set; }
    public string? AssignedTo { get; set; }
    public string? AllocationZones { get; set; }
    public string? Area { get; set; }
    public string? BatchType { get; set; }
    
    public string? Notes { get; set; }

    public bool PackOne { get; set; }
    
    /// <summary>
    /// Actual picked lines count for batch (computed from OrderPicks via BatchPickTaskLines)
    /// </summary>
    public int? LinesPicked { get; set; }
    
    /// <summary>
    /// Last picked DateTime for batch
    /// </summary>
    public DateTime? LastPickedDateTime { get; set; }
    
    /// <summary>
    /// Last picked by user for batch
    /// </summary>
    public string? LastPickedBy { get; set; }
}
