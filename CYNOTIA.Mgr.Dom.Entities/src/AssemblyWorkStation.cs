/*
 * A work station whose constructor fixes its Type to Assembly.
 */
using CYNOTIA.Mgr.Dom.Entities.Abstract;
using CYNOTIA.Mgr.Dom.Entities.Enums;

namespace CYNOTIA.Mgr.Dom.Entities;

public class AssemblyWorkStation : WorkStation
{
    public AssemblyWorkStation() => Type = WorkStationType.Assembly;
}
