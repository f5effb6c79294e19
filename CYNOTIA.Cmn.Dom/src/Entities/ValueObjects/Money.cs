using System.ComponentModel.DataAnnotations.Schema;

namespace CYNOTIA.Cmn.Dom.Entities.ValueObjects;

/// <summary>
/// An amount in the minor units of its currency (cents for USD), with the three-letter currency code.
/// </summary>
[ComplexType]
public record Money(long MinorUnits, string Currency);
