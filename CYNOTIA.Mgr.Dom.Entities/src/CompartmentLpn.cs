/*
 * An LPN whose constructor fixes its Type to Compartment.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class CompartmentLpn : Lpn
{
    public CompartmentLpn() => Type = LpnType.Compartment;
}
