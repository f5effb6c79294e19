/*
 * Pack progress states, from NotPacked at 0 to Skipped at 4.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PackStatus
{
    NotPacked,
    PartiallyPacked,
    PackedWithShortPacks,
    Packed,
    Skipped
}
