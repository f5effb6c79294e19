/*
 * Location types to exclude; the bits combine, so Hold|Reserve equals 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

[Flags]
public enum InventoryLocationTypeExclusions
{
    None = 0,
    Hold = 1,
    Reserve = 2,
    Replenish = 4,
    BackStock = 8,
    Receive = 16,
    Pick = 32,
    Ship = 64
}
