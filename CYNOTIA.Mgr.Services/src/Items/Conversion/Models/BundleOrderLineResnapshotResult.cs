/*
 * Holds the outcome of re-snapshotting bundle order lines: update counts, the lines skipped with
 * their reasons, and the pick tickets listed for rebuilding.
 */
namespace CYNOTIA.Mgr.Services.Items.Conversion.Models;


public sealed class BundleOrderLineResnapshotResult
{
    public bool DryRun { get; set; }

    public int OrdersUpdated { get; set; }

    public int OrderLinesUpdated { get; set; }

    /// <summary>
    /// Both lists start out empty rather than null.
    /// </summary>
    public List<BundleResnapshotSkippedOrderLine> SkippedOrderLines { get; set; } = [];

    public List<BundleResnapshotPickTicket> PickTicketsToRebuild { get; set; } = [];
}
