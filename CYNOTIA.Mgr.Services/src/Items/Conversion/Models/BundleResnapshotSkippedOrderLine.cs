/*
 * Describes one order line that a resnapshot skipped, with a free-text reason.
 */
namespace CYNOTIA.Mgr.Services.Items.Conversion.Models;


public sealed class BundleResnapshotSkippedOrderLine
{
    public string OrderNumber { get; set; } = string.Empty;

    public int LineNumber { get; set; }

    public string ItemNumber { get; set; } = string.Empty;

    public string Reason { get; set; } = string.Empty;
}
