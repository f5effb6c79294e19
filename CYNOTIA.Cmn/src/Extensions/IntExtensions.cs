/*
 * Tells whether adding two ints would overflow, without doing the addition.
 */
namespace CYNOTIA.Cmn.Extensions;

public static class IntExtensions
{
    public static bool AddingWillOverflow(this int x, int y)
    {
        // Only same-sign operands can overflow; comparing against MaxValue - x or MinValue - x
        // keeps the check itself in range.
        if (x > 0 && y > 0)
        {
            if (y > int.MaxValue - x)
            {
                return true;
            }
        }

        if (x < 0 && y < 0)
        {
            if (y < int.MinValue - x)
            {
                return true;
            }
        }

        return false;
    }
}
