using System.Globalization;
using CYNOTIA.Cmn.Dom.Entities.Enums;
using CYNOTIA.Cmn.Dom.Entities.ValueObjects;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace CYNOTIA.Cmn.Dom.Converters;

/// <summary>
/// Stores a Weight in one column as its value and unit, e.g. "12.5 Kilogram".
/// </summary>
public class WeightConverter() : ValueConverter<Weight, string>(
    w => w.Value.ToString(CultureInfo.InvariantCulture) + " " + w.Uom,
    s => Parse(s))
{
    private static Weight Parse(string s)
    {
        var parts = s.Split(' ');
        return new Weight(decimal.Parse(parts[0], CultureInfo.InvariantCulture), Enum.Parse<WeightUom>(parts[1]));
    }
}
