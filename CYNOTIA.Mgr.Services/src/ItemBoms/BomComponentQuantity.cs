/*
 * Multiplies a component's per-parent quantity by the line quantity and rounds up to whole units.
 */
namespace CYNOTIA.Mgr.Services.ItemBoms;


public static class BomComponentQuantity
{
    /// <summary>
    /// For example, 0.25 per parent unit on a 5-unit line gives 1.25, which Math.Ceiling raises to
    /// 2 before the cast to int.
    /// </summary>
    public static int ForLineQuantity(decimal quantityPerParentUnit, int lineQuantity) =>
        (int)Math.Ceiling(quantityPerParentUnit * lineQuantity);
}
