/*
 * A WorkStation subtype whose constructor fixes Type to Packing.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class PackingWorkStation : WorkStation
{
    public PackingWorkStation()
        => Type = WorkStationType.Packing;
}
