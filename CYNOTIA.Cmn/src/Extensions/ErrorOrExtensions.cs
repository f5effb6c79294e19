/*
 * Combines the error descriptions of an ErrorOr result, or of an Error list, into one string with
 * the separator placed only between items. A non-error result or an empty list gives an empty
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ErrorOr;

namespace CYNOTIA.Cmn.Extensions;

public static class ErrorOrExtensions
{
    public static string JoinErrorDescriptionsToString<T>(this ErrorOr<T> errorOr, string separator = ", ")
    {
        ArgumentNullException.ThrowIfNull(errorOr);
        ArgumentNullException.ThrowIfNull(separator);

        if (!errorOr.IsError)
        {
            return string.Empty;
        }

        int count = errorOr.Errors.Count;
        // A single error returns its description directly and skips the builder.
        if (count == 1)
        {
            Error firstError = errorOr.FirstError;
            return firstError.Description;
        }

        StringBuilder sb = new StringBuilder();
        // The separator follows every item but the last, so descriptions a, b, c joined with ", "
        // give "a, b, c".
        int lastIndex = count - 1;
        foreach ((int i, Error e) in errorOr.Errors.Index())
        {
            sb.Append(e.Description);
            if (i != lastIndex)
            {
                sb.Append(separator);
            }
        }

        return sb.ToString();
    }

    public static string JoinDescriptionsToString(this List<Error> errors, string separator = ", ")
    {
        ArgumentNullException.ThrowIfNull(errors);
        ArgumentNullException.ThrowIfNull(separator);

        // An empty list gives an empty string instead of throwing.
        if (errors.Count == 0)
        {
            return string.Empty;
        }

        if (errors.Count == 1)
        {
            Error firstError = errors.First();
            return firstError.Description;
        }

        StringBuilder sb = new StringBuilder();
        int lastIndex = errors.Count - 1;
        foreach ((int i, Error e) in errors.Index())
        {
            sb.Append(e.Description);
            if (i != lastIndex)
            {
                sb.Append(separator);
            }
        }

        return sb.ToString();
    }
}
