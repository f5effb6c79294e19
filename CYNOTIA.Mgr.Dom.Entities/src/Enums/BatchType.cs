/*
 * Kinds of batch: Standard, PackOne or CellPick, numbered 0 to 2.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum BatchType
{
    Standard,
    PackOne,
    CellPick
}
