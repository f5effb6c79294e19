using CYNOTIA.Cmn.Dom.Entities.Enums;

namespace CYNOTIA.Cmn.Dom.Entities.ValueObjects;

/// <summary>
/// A weight with its unit.
/// </summary>
public readonly record struct Weight(decimal Value, WeightUom Uom);
