/*
 * Pushes each item of a sequence onto a stack in order, so the last item ends on top; null or
 * empty input does nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYNOTIA.Cmn.Extensions;

public static class StackExtensions
{
    public static void PushRange<T>(this Stack<T> stack, IEnumerable<T> range)
    {
        if (range == null || !range.Any())
        {
            return;
        }

        foreach (T item in range)
        {
            stack.Push(item);
        }
    }
}
