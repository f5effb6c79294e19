using Mediator;
using CYNOTIA.Mgr.Dom;
using CYNOTIA.Mgr.Services.PickTicketConsolidations.Core;

namespace CYNOTIA.Mgr.Services.AssemblyConsolidations.Core;

/// <summary>
/// Base of the assembly consolidation services: the consolidation numbering, facility and pick
/// ticket lookups that every consolidation kind shares.
/// </summary>
public abstract class AssemblyConsolidationServiceBase : PickTicketConsolidationServiceBase
{
    protected AssemblyConsolidationServiceBase(ManagerContext db, IPublisher publisher) : base(db, publisher)
    {
    }
}
