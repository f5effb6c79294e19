/*
 * A request to turn one item master into a bundle from a component list, with dry-run and
 * order-line flags.
 */
namespace CYNOTIA.Mgr.Services.Items.Conversion.Models;


public sealed record ConvertItemToBundle
{
    public int ItemMasterId { get; init; }

    public string? Notes { get; init; }

    public bool ApplyToAvailableOrderLines { get; init; }

    public bool DryRun { get; init; }

    public IReadOnlyList<ConvertItemToBundleComponent> Components { get; init; } = [];
}
