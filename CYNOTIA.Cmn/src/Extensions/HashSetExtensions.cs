/*
 * Adds each item of a sequence to a set, which drops duplicates; a null or empty sequence does
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace CYNOTIA.Cmn.Extensions;

public static class HashSetExtensions
{
    public static void AddRange<T>(this HashSet<T> set, IEnumerable<T> range)
    {
        if (range == null || !range.Any())
        {
            return;
        }

        foreach (T item in range)
        {
            set.Add(item);
        }
    }
}
