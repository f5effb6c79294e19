/*
 * An Lpn subtype whose constructor sets Type to Pallet.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PalletLpn : Lpn
{
    public PalletLpn()
        => Type = LpnType.Pallet;
}
