namespace CYNOTIA.Mgr.Services.PickingProcesses.Models;

/// <summary>
/// Outcome of linking many carts to a picking process: how many links were added, and the labels of
/// the carts skipped because they carry work for another picking process.
/// </summary>
public record CartLinkResult(int LinkedCount, IReadOnlyList<string> SkippedCartLabels);
