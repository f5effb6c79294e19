/*
 * Weight units, stored by member name: renaming one breaks reading saved weights.
 */
namespace CYNOTIA.Cmn.Dom.Entities.Enums;

public enum WeightUom
{
    Ounce, Pound, Gram, Kilogram
}
