/*
 * Paper sizes run 0 to 5 in order, then take 9, 6, 7 and 8.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum PaperSizes
{
    Letter,
    Standard4X6,
    Standard5X3,
    Standard4x1_5,
    Standard3x1,
    Standard2x1,
    Standard1x2 = 9,
    Standard1x_5 = 6,
    Standard_5x1,
    Standard_5x1_5
}
