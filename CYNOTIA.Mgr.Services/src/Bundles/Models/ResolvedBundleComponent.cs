namespace CYNOTIA.Mgr.Services.Bundles.Models;

/// <summary>One leaf after recursion over nested bundle components.</summary>
public sealed record ResolvedBundleComponent(int LeafItemMasterId, decimal QuantityPerBundleUnit);
