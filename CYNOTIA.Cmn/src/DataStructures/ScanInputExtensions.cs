/*
 * Trims leading and trailing white space from scanned text; null passes through as null.
 */
using System.Diagnostics.CodeAnalysis;

namespace CYNOTIA.Cmn.DataStructures;

public static class ScanInputExtensions
{
    [return: NotNullIfNotNull("value")]
    public static string? NormalizeScan(this string? value)
    {
        return value?.Trim();
    }
}
