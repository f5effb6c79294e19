namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// Materialized shape of a resolved substitute row for a BOM component.
/// </summary>
public sealed record ResolvedBomSubstitute(
    int SubstituteItemMasterId,
    int Priority,
    decimal SubstitutionRatio);
