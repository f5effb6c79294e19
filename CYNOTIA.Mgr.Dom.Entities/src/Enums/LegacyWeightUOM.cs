/*
 * Weight units; Ounce is 0 and the default, and Kilogram is 3.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum LegacyWeightUOM
{
    Ounce, Pound, Gram, Kilogram
}
