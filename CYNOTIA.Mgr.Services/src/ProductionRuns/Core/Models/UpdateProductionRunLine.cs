namespace CYNOTIA.Mgr.Services.ProductionRuns.Core.Models;

/// <summary>
/// Editable fields of a run line; the quantity stays within the order line's open quantity and at
/// or above what is produced.
/// </summary>
public class UpdateProductionRunLine
{
    public int Quantity { get; set; }
    public string? Notes { get; set; }
    public string? BgColor { get; set; }
    public string? FgColor { get; set; }
}
