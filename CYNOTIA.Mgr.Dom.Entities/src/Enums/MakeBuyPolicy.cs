/*
 * Make or buy choices; BuyOnly is 0 and the default.
 */
namespace CYNOTIA.Mgr.Dom.Entities.Enums;

public enum MakeBuyPolicy
{
    BuyOnly,
    MakeOnly,
    MakeIfShort,
    EitherPreferBuy,
    EitherPreferMake
}
