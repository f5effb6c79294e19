/*
 * Splits a sequence into arrays of at most the given size, each paired with its start index and
 * exclusive end index in the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYNOTIA.Cmn.Extensions;

public static class IEnumerableExtensions
{
    public static IEnumerable<(T[] Chunk, int StartIndex, int EndIndex)> ChunkWithRange<T>(this IEnumerable<T> source, int size)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentOutOfRangeException.ThrowIfLessThan(size, 1);

        int currentIndex = 0;
        foreach (T[] chunk in source.Chunk(size))
        {
            // With size 3 over 7 items the ranges are 0–3, 3–6 and 6–7.
            int endIndex = currentIndex + chunk.Length;
            yield return (chunk, currentIndex, endIndex);
            currentIndex = endIndex;
        }
    }
}
