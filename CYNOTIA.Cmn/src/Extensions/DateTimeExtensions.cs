using System;

namespace CYNOTIA.Cmn.Extensions;

public static class DateTimeExtensions
{
    /// <summary>
    /// Returns a copy of the <see cref="DateTime"/> with <see cref="DateTimeKind.Utc"/> specified,
    /// without modifying the underlying value. Use only when you are certain the DateTime already
    /// represents UTC but its Kind property is set to Unspecified.
    /// </summary>
    /// <param name="dateTime">The value to reinterpret as UTC.</param>
    /// <returns>A new <see cref="DateTime"/> with Kind set to <see cref="DateTimeKind.Utc"/>.</returns>
    public static DateTime SpecifiedAsUtc(this DateTime dateTime)
    {
        // SpecifyKind only relabels the Kind and leaves the ticks alone, so an Unspecified local
        // time passed here is taken as UTC with no shift.
        return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
    }
}
