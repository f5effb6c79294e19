namespace CYNOTIA.Mgr.Services.ItemBoms.Models;

/// <summary>
/// One flattened component row within a <see cref="ResolvedBom"/>.
/// <para><c>EffectiveQuantity</c> is the material-demand quantity; <c>ScrapFactor</c> is retained
/// separately.</para>
/// <para><c>OperationSequence</c> is carried through from the stored row (<c>null</c> =
/// assembly-level component).</para>
/// </summary>
public sealed record ResolvedBomComponent(
    int ItemMasterId,
    decimal EffectiveQuantity,
    decimal ScrapFactor,
    int? OperationSequence,
    IReadOnlyList<ResolvedBomSubstitute> Substitutes);
