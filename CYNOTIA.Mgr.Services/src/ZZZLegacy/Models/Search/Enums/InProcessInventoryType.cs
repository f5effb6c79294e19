namespace CYNOTIA.Mgr.Services.ZZZLegacy.Models.Search.Enums;

/// <summary>
/// Where legacy in-process stock sits: on a cart (order line) or a PO receipt not yet put away.
/// </summary>
public enum InProcessInventoryType
{
    Cart = 0,
    Receipt = 1
}
