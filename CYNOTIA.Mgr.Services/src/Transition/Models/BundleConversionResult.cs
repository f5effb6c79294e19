/*
 * Carries the input and outcome of converting bundle items. Each input names a bundle item and its
 * BOM component lines. The result gathers counts, error messages, pick tickets to rebuild and
 * order lines skipped with a reason, plus the DryRun flag. All lists start empty rather than null.
 */
namespace CYNOTIA.Mgr.Services.Transition.Models;

// One component line of a bundle's BOM.
public class BomConversionComponentInput
{
    public string ItemNumber { get; set; } = string.Empty;
    public decimal Quantity { get; set; }
    /// <summary>
    /// Nullable, so a missing scrap factor stays distinct from an explicit zero.
    /// </summary>
    public decimal? ScrapFactor { get; set; }
    public bool IsOptional { get; set; }
}

// A bundle item plus its BOM component lines.
public class BundleConversionInput
{
    public string ItemNumber { get; set; } = string.Empty;
    public List<BomConversionComponentInput> Components { get; set; } = new();
}

public class BundleConversionResult
{
    public bool DryRun { get; set; }
    public int TotalProcessed { get; set; }
    public int Converted { get; set; }
    public int Skipped { get; set; }
    public int Errored { get; set; }
    public int OrderLinesUpdated { get; set; }
    public List<string> Errors { get; set; } = new();
    /// <summary>
    /// Each entry keeps both the ids and the readable ticket and order numbers.
    /// </summary>
    public List<BundleConversionPickTicket> PickTicketsToRebuild { get; set; } = new();
    public List<BundleConversionSkippedOrderLine> SkippedOrderLines { get; set; } = new();
}

public class BundleConversionPickTicket
{
    public Guid PickTicketId { get; set; }
    public Guid OrderId { get; set; }
    public string PickTicketNumber { get; set; } = string.Empty;
    public string OrderNumber { get; set; } = string.Empty;
}

/// <summary>
/// Names the order line by order number and line number, with a free-text Reason.
/// </summary>
public class BundleConversionSkippedOrderLine
{
    public string OrderNumber { get; set; } = string.Empty;
    public int LineNumber { get; set; }
    public string ItemNumber { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}
