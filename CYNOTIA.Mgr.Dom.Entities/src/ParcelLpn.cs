/*
 * An Lpn subtype whose constructor sets Type to Parcel.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ParcelLpn : Lpn
{
    public ParcelLpn()
        => Type = LpnType.Parcel;
}
