/*
 * An Lpn whose constructor sets its Type to LpnType.Tote.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class ToteLpn : Lpn
{
    public ToteLpn()
    {
        Type = LpnType.Tote;
    }
}
