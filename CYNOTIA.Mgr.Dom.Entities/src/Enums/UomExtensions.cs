/*
 * Obsolete extension that maps a UOM to a short code: Each becomes "EA", Case becomes "CS", and
 * any other value becomes an empty string.
 */
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;

namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public static class UomExtensions
{
    [Obsolete("Separation of eaches and cases will be going away.")]
    public static string ToUOMString(this UOM val) => val switch
    {
        UOM.Each => "EA",
        UOM.Case => "CS",
        _ => string.Empty
    };
}
